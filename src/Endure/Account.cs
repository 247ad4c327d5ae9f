/*
 * Models a player account as an id, a token and a type tag, with factory methods that return the
 * concrete kinds so callers only ever handle the abstract Account.
 */
using System;
using Endure.JsonFx.Json;

namespace Endure
{
    public abstract class Account
    {
        public abstract string Id { get; }
        public abstract string Token { get; }
        public abstract string AccountType { get; }

        /// <summary>
        /// The returned account reports an empty token and an empty type tag.
        /// </summary>
        public static Account CreateNoAuth(string Id)
        {
            return new NoAuthAccount(Id);
        }

        public static Account CreateFacebook(string Id, string Token)
        {
            return new FacebookAccount(Id, Token);
        }
    }

    class FacebookAccount : Account
    {
        /// <summary>
        /// Every FacebookAccount reports this same type tag.
        /// </summary>
        private static readonly string accountType = "fb";
        private String id;
        private String token;

        public FacebookAccount(String Id, String Token)
        {
            id = Id;
            token = Token;
        }

        public override string Id
        {
            get { return id; }
        }

        public override string Token
        {
            get { return token; }
        }

        public override string AccountType
        {
            get { return accountType; }
        }
    }
}
