/*
 * An account known only by its id; its token and account type are both the empty string.
 */
namespace Endure
{
    class NoAuthAccount : Account
    {
        private string id;
        public NoAuthAccount(string Id)
        {
            id = Id;
        }

        public override string Id
        {
            get { return id; }
        }

        public override string Token
        {
            get { return string.Empty; }
        }

        public override string AccountType
        {
            get { return string.Empty; }
        }
    }
}
