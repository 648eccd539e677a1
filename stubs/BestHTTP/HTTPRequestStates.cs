// Stand-in for BestHTTP's BestHTTP.HTTPRequestStates (BestHTTP plugin): where a request is, and how it ended.
namespace BestHTTP
{
    public enum HTTPRequestStates { Initial, Queued, Processing, Finished, Error, Aborted, ConnectionTimedOut, TimedOut }
}
