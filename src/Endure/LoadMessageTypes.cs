/*
 * Field shapes for the load request sent to the server and for each per-account entry in its
 * reply.
 */
namespace Endure
{
    class LoadExecutable
    {
        public string execute = "load";
        public string[] accounts;
        public string bucket;
        public int v;
    }

    class LoadResponse<T>
    {
        public string account;
        public T dto;
    }
}
