// Stand-in for BestHTTP's BestHTTP.HTTPMethods (BestHTTP plugin): the request methods.
namespace BestHTTP
{
    public enum HTTPMethods { Get, Head, Post, Put, Delete, Patch }
}
