/*
 * Polls the trading backend on two repeating timers and passes the results to the plugin. A
 * 1.5-second timer starts the accounts, orders and positions workers, and a five-minute timer
 * starts the profile worker. Each worker fetches through UserController on a pool thread, and its
 * completion handler either hands the list or profile to the plugin or reports an error through
 * SendMessage. InitializeTimer must run before anything else, and disposeTimer stops the timers
 * and clears the shared plugin reference that every handler checks. Once cancelOrdersTask sets
 * isOrderQueued, order polling is held off and any fetched orders are thrown away.
 */
using System;
using System.Timers;
using Norbefen.ESignal.Plugin.Models;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;

namespace Norbefen.ESignal.Plugin.Controllers
{
    public sealed class AutoRefreshController
    {

        /// <summary>
        /// Shared by every timer and worker handler. disposeTimer sets it to null, and each handler
        /// treats null as the signal to stop.
        /// </summary>
        private NorbefenPlugin norbefenPlugin;
        private System.Timers.Timer refreshTimer;
        private System.Timers.Timer refreshProfileTimer;
        /// <summary>
        /// There is one worker per kind of data, so a slow fetch of one kind never delays the
        /// others. Checking IsBusy on each worker keeps at most one fetch of each kind in flight.
        /// </summary>
        private BackgroundWorker bwProfile;
        private BackgroundWorker bwAccounts;
        private BackgroundWorker bwOrders;
        private BackgroundWorker bwPositions;

        public AutoRefreshController(NorbefenPlugin norbefenPlugin)
        {
            this.norbefenPlugin = norbefenPlugin;
        }

        /// <summary>
        /// All four workers are built before either timer is enabled, because the Elapsed handlers
        /// dereference the workers and would throw if a tick came first. A failure part way through
        /// is shown in a message box and leaves the controller only partly set up.
        /// </summary>
        public void InitializeTimer()
        {
            try
            {
                bwProfile = new BackgroundWorker();
                bwProfile.WorkerSupportsCancellation = true;
                bwProfile.WorkerReportsProgress = false;
                bwProfile.DoWork += bwProfile_DoWork;
                bwProfile.RunWorkerCompleted += bwProfile_RunWorkerCompleted;

                bwAccounts = new BackgroundWorker();
                bwAccounts.WorkerSupportsCancellation = true;
                bwAccounts.WorkerReportsProgress = false;
                bwAccounts.DoWork += bwAccounts_DoWork;
                bwAccounts.RunWorkerCompleted += bwAccounts_RunWorkerCompleted;

                bwOrders = new BackgroundWorker();
                bwOrders.WorkerSupportsCancellation = true;
                bwOrders.WorkerReportsProgress = false;
                bwOrders.DoWork += bwOrders_DoWork;
                bwOrders.RunWorkerCompleted += bwOrders_RunWorkerCompleted;

                bwPositions = new BackgroundWorker();
                bwPositions.WorkerSupportsCancellation = true;
                bwPositions.WorkerReportsProgress = false;
                bwPositions.DoWork += bwPositions_DoWork;
                bwPositions.RunWorkerCompleted += bwPositions_RunWorkerCompleted;

                // AutoReset defaults to true, so this timer fires every 1500 ms on a pool thread
                // until it is disabled. The first tick comes 1.5 s after enabling, not at once.
                refreshTimer = new System.Timers.Timer(1500);
                refreshTimer.Elapsed += OnTimedEvent;

                // The first profile refresh likewise arrives only after a full interval: 300000 ms
                // = 5 × 60 × 1000, which is five minutes after enabling.
                refreshProfileTimer = new System.Timers.Timer(300000); // refresh profile every five mins
                refreshProfileTimer.Elapsed += OnProfileTimedEvent;


                refreshTimer.Enabled = true;
                refreshProfileTimer.Enabled = true;
            }
            catch(Exception e)
            {
                MessageBox.Show(@"Error initializing timers: " + e.Message);
            }
        }

        /// <summary>
        /// Disables both timers before dropping them and the plugin reference. A tick or worker
        /// already running can still finish, so handlers then see a null plugin and return without
        /// pushing data. Calling this before InitializeTimer throws, because the timers are still
        /// null.
        /// </summary>
        public void disposeTimer()
        {
            refreshTimer.Enabled = false;
            refreshTimer = null;
            refreshProfileTimer.Enabled = false;
            refreshProfileTimer = null;
            norbefenPlugin = null;
        }

        /// <summary>
        /// Runs on a pool thread at each 1.5 s tick, and does nothing once disposeTimer has cleared
        /// the plugin.
        /// </summary>
        private void OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            if (norbefenPlugin == null)
            {
                return;
            }
            
            kickoffWorkerThreads();
        }
        
        private void OnProfileTimedEvent(Object source, ElapsedEventArgs e)
        {
            if (norbefenPlugin == null)
            {
                return;
            }

            kickoffProfileWorkerThreads();
        }

        /// <summary>
        /// After cancelOrdersTask sets this, it stays true until a caller clears it through this
        /// setter. While it is true, no new orders fetch starts and any fetch that completes is
        /// discarded.
        /// </summary>
        public bool isOrderQueued { get; set; }
        
        /// <summary>
        /// The flag is set before CancelAsync so the running DoWork sees it at its re-check.
        /// CancelAsync only raises CancellationPending and does not interrupt a fetch in progress.
        /// The empty catch also absorbs the NullReferenceException thrown when this is called
        /// before InitializeTimer.
        /// </summary>
        public void cancelOrdersTask()
        {
            try
            {
                isOrderQueued = true;
                bwOrders.CancelAsync();
            }
            catch (System.Exception) { }
        }

        /// <summary>
        /// RunWorkerAsync throws InvalidOperationException on a busy worker, so IsBusy gates each
        /// start. A fetch slower than 1.5 s skips ticks instead of stacking up.
        /// </summary>
        private void kickoffWorkerThreads()
        {
            if (!bwAccounts.IsBusy)
            {
                bwAccounts.RunWorkerAsync();
            }

            if (!bwOrders.IsBusy && !isOrderQueued)
            {
                bwOrders.RunWorkerAsync();
            }

            if (!bwPositions.IsBusy)
            {
                bwPositions.RunWorkerAsync();
            }
        }

        private void kickoffProfileWorkerThreads()
        {
            if (!bwProfile.IsBusy)
            {
                bwProfile.RunWorkerAsync();
            }
        }

        /// <summary>
        /// BackgroundWorker catches any exception thrown here, including one from a null plugin
        /// after disposeTimer, and delivers it as e.Error to the completion handler.
        /// </summary>
        private void bwProfile_DoWork(object sender, DoWorkEventArgs e)
        {
            // This is running on a separate thread.
            NorbefenUserProfile jo = UserController.GetUserProfile(norbefenPlugin.ConnectionSettings);
            e.Result = jo;
        }

        /// <summary>
        /// The worker is started from a timer pool thread that has no UI synchronization context,
        /// so this handler also runs on a pool thread. The plugin is copied to a local so a
        /// concurrent disposeTimer cannot null it between the check and its use.
        /// </summary>
        private void bwProfile_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            // The plugin may have been disposed while the call was running, or is while this runs.
            NorbefenPlugin plugin = norbefenPlugin;
            if (e == null || worker == null || plugin == null)
            {
                return;
            }

            // e.Result is read only in the else branch, because reading it after an error or
            // cancellation throws. A cancellation without an error is dropped silently.
            if ((e.Cancelled == true) || (e.Error != null) || worker.CancellationPending)
            {
                if (e.Error != null)
                {
                    plugin.SendMessage(
                        @"Error updating the user profile!. The system will continue to try again automatically.");
                    return;
                }
            }
            else
            {
                plugin.UserProfile = (NorbefenUserProfile)e.Result;
            }
        }

        /// <summary>
        /// Fetches balances for the accounts handler. Any exception surfaces as e.Error rather than
        /// ending the timer loop.
        /// </summary>
        private void bwAccounts_DoWork(object sender, DoWorkEventArgs e)
        {
            // This is running on a separate thread.
            List<NorbefenBalance> data = UserController.GetUserBalances(norbefenPlugin.ConnectionSettings);
            e.Result = data;
            
        }

        private void bwAccounts_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            NorbefenPlugin plugin = norbefenPlugin;
            if (e == null || worker == null || plugin == null)
            {
                return;
            }

            // The same pattern as the profile handler applies: an error sends a message,
            // cancellation is ignored, and only a clean run forwards the balance list.
            if ((e.Cancelled == true) || (e.Error != null) || worker.CancellationPending)
            {
                if (e.Error != null)
                {
                    plugin.SendMessage(@"Error updating the user accounts! The system will continue to try again automatically.");
                    return;
                }
            }
            else
            {
                plugin.sendAccountsToApp((List<NorbefenBalance>)e.Result);
            }
        }
        
        private void bwOrders_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;

            // Whenever an order is queued, it will kill the thread worker
            if (isOrderQueued)
            {
                // This is running on a separate thread.
                e.Cancel = true;
                // Setting Cancel makes the completion handler see Cancelled as true, so it never
                // reads a missing Result.
                Thread.Sleep(200);
            }
            else
            {
                // This is running on a separate thread.
                List<NorbefenOrder> data = UserController.GetUserOrders(norbefenPlugin.ConnectionSettings);
                e.Result = data;
                
            }
            
            // The flag is checked again after the fetch because cancelOrdersTask may have run
            // while it was in flight. Setting Cancel then discards the fetched list instead of
            // sending it.
            if (worker.CancellationPending || isOrderQueued)
            {
                e.Cancel = true;
                Thread.Sleep(200);
            }
        }

        private void bwOrders_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            NorbefenPlugin plugin = norbefenPlugin;
            if (e == null || worker == null || plugin == null)
            {
                return;
            }

            // The queued flag is checked here as well, so a flag set after DoWork finished still
            // suppresses the send.
            if ((e.Cancelled == true) || worker.CancellationPending || isOrderQueued)
            {
                return;
            }

            // Unlike the other handlers, a failed orders fetch is dropped without a message, and
            // the next tick retries.
            if (e.Error != null) 
            {
                return;
            }
            else
            {
                plugin.sendOrdersToApp((List<NorbefenOrder>)e.Result);
            }
        }

        private void bwPositions_DoWork(object sender, DoWorkEventArgs e)
        {
            // This is running on a separate thread.
            List<NorbefenPosition> data = UserController.GetUserPositions(norbefenPlugin.ConnectionSettings);
            e.Result = data;
        }

        /// <summary>
        /// An error sends a message. A clean run forwards the positions list. A cancellation with
        /// no error falls through and does nothing.
        /// </summary>
        private void bwPositions_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            NorbefenPlugin plugin = norbefenPlugin;
            if (e == null || plugin == null || worker == null)
            {
                return;
            }

            if ((e.Cancelled == true) || worker.CancellationPending || e.Error != null)
            {
                if (e.Error != null)
                {
                    plugin.SendMessage(@"Error updating the user positions! The system will continue to try again automatically.");
                    return;
                }
            }
            else
            {
                plugin.sendPositionsToApp((List<NorbefenPosition>)e.Result);
            }


        }
    }
}
