// Stand-in for the trading platform's API (the platform can't be had here): its exception type.
namespace InteractiveData.eSignalDesktop.Trading.Exceptions
{
    public class Exception : System.Exception
    {
        public Exception(string message) : base(message) { }

        public Exception(string message, System.Exception inner) : base(message, inner) { }
    }
}
