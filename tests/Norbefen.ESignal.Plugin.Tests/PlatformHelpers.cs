/*
 * Supplies the test harness. RecordingHost acts as the platform and keeps every object the plug-in
 * sends in one locked list, which tests filter by type or poll with WaitFor. Request captures how
 * a method call ended. Brokerage starts the brokerage service on a free loopback port and points
 * NORBEFEN_BASE_URI at it. The collection shares one Brokerage, while PluginTestBase reloads its
 * seed and attaches a fresh plug-in to a fresh host for each test, disconnecting it afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using InteractiveData.eSignalDesktop.Trading;
using Norbefen.ESignal.Plugin.Extensions;
using Norbefen.Stubs.Brokerage;
using Xunit;

namespace Norbefen.ESignal.Plugin.Tests
{
    /// <summary>
    /// The platform's part: records every call the plug-in makes on it.
    /// </summary>
    public class RecordingHost : IPluginHost
    {
        /// <summary>
        /// Holds every sent object of every kind in arrival order, behind a lock because WaitFor
        /// reads it while the plug-in may still be sending.
        /// </summary>
        readonly List<object> sent = new List<object>();

        public event Action<string> SymbolSubscribed;
        /// <summary>
        /// Unsubscription handlers are discarded.
        /// </summary>
        public event Action<string> SymbolUnsubscribed { add { } remove { } }

        /// <summary>
        /// Acts as the platform subscribing a symbol: raises SymbolSubscribed, so the plug-in's
        /// handler runs on the caller's thread.
        /// </summary>
        public void Subscribe(string symbol) { SymbolSubscribed(symbol); }

        public List<T> Sent<T>()
        {
            // Returns a filtered copy, so the caller can enumerate it while more objects arrive.
            lock (sent) return sent.OfType<T>().ToList();
        }

        void Record(object value)
        {
            lock (sent) sent.Add(value);
        }

        /// <summary>
        /// Only the format string is kept, so tests match messages by their unformatted text.
        /// </summary>
        public void SendMessage(string format, params object[] args) { Record(format); }
        public void SetCustomLogsDirectory(string directory) { }
        public void SendConnectionState(ConnectionState state) { Record(state); }
        public void EndOfAllHistory() { Record("end of all history"); }
        public void SendOrder(OrderData order) { Record(order); }
        public void SendExecution(ExecutionData execution) { Record(execution); }
        public void SendAccount(AccountData account) { Record(account); }
        public void SendPosition(PositionData position) { Record(position); }
        public void SendSymbol(string symbolId, SymbolData symbol) { Record(symbol); }

        /// <summary>
        /// Waits up to ten seconds for a sent object that matches.
        /// </summary>
        public T WaitFor<T>(Func<T, bool> match)
        {
            // 100 polls 100 ms apart make the ten seconds; the latest match wins.
            for (int i = 0; i < 100; i++)
            {
                T found = Sent<T>().LastOrDefault(match);
                if (found != null) return found;
                Thread.Sleep(100);
            }
            throw new TimeoutException("Nothing matching was sent as " + typeof(T).Name);
        }
    }

    public class Request : IMethodRequest
    {
        /// <summary>
        /// Succeeded sets Result and Failed sets Failure; both stay null until the plug-in answers.
        /// </summary>
        public string Result, Failure;

        public void Succeeded(string result) { Result = result; }
        public void Failed(string reason) { Failure = reason; }
    }

    /// <summary>
    /// The brokerage stand-in on a loopback port, with the setting NORBEFEN_BASE_URI pointed at it
    /// before the plug-in first reads it.
    /// </summary>
    public class Brokerage : IDisposable
    {
        public readonly BrokerageService Service;

        public Brokerage()
        {
            // Port 0 lets the system choose a free port; the listener stops at once so the service
            // can bind the same port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string prefix = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            // Set before the service starts and before any test builds a plug-in.
            Environment.SetEnvironmentVariable("NORBEFEN_BASE_URI", prefix);
            // seed.xml is read from the test output directory.
            Service = new BrokerageService(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "seed.xml"));
            Service.Start(prefix);
        }

        public void Dispose() { Service.Stop(); }
    }

    /// <summary>
    /// One Brokerage serves every class in this collection and is disposed after the last; xUnit
    /// runs a collection's tests one at a time.
    /// </summary>
    [CollectionDefinition("Brokerage")]
    public class BrokerageCollection : ICollectionFixture<Brokerage> { }

    /// <summary>
    /// A plug-in attached to a recording host, with the brokerage stand-in back at its seed.
    /// </summary>
    [Collection("Brokerage")]
    public abstract class PluginTestBase : IDisposable
    {
        /// <summary>
        /// Account numbers and option symbols for tests that use the seed data.
        /// </summary>
        protected const string Margin = "6YA10001", Cash = "6YA10002";
        protected const string Call = "XYZ270115C00045000", Put = "XYZ270115P00040000";

        protected readonly NorbefenPlugin Plugin = new NorbefenPlugin();
        protected readonly RecordingHost Host = new RecordingHost();

        protected PluginTestBase(Brokerage brokerage)
        {
            // xUnit builds a new instance for each test, so each test starts from the seed state.
            brokerage.Service.Load();
            Plugin.OnHostAttach(Host);
        }

        /// <summary>
        /// Disconnects after each test so no connection carries over into the next.
        /// </summary>
        public void Dispose() { Plugin.Disconnect(); }

        /// <summary>
        /// Types the code into the connection settings page and presses Authorize.
        /// </summary>
        protected IConnectionSettingsPage Authorize(string code)
        {
            var page = (Form)Plugin.CreateConnectionSettingsPage();
            // Shown first so tests can check Visible after the click.
            page.Show();
            page.Controls["textBoxAuthCode"].Text = code;
            ((Button)page.Controls["buttonAuthorize"]).PerformClick();
            return (IConnectionSettingsPage)page;
        }

        protected NorbefenConnectionSettings Connect()
        {
            // "code-1" is the code the service accepts, as PagesTests checks.
            var settings = (NorbefenConnectionSettings)Authorize("code-1").ConnectionSettings;
            Plugin.Connect(settings);
            return settings;
        }

        protected static PluginOrderData Order(string account, string symbol, OrderAction action, int quantity, StandardOrderType type)
        {
            // Every order built here has id "1"; callers set any other fields.
            return new PluginOrderData("1", symbol) { Account = account, Action = action, TotalQuantity = quantity, Type = new OrderType(type) };
        }

        protected Request Place(PluginOrderData order)
        {
            var request = new Request();
            // The returned Request shows which callback the plug-in invoked.
            Plugin.PlaceOrder(order, request);
            return request;
        }
    }
}
