/*
 * Runs a remote firmware update on one camera over HTTP and reports its progress as EUpdateStatus
 * values. The constructor copies connection settings from a dictionary, and startUpdate launches a
 * BackgroundWorker. Its DoWork reads the camera's update state, sends the remote update command if
 * nothing is running, then polls the state until a final result or a time limit. Each state goes
 * through ReportProgress to online_update_ProgressChanged, which stores it in status and raises
 * OnStatusChanged. URLs and state parsing exist only for the NT9852 chipset.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;

namespace GalteRo
{
    public class UpdateProcess
    {

        /// <summary>
        /// Signature for OnStatusChanged; subscribers receive the new status in the event args.
        /// </summary>
        public delegate void UpdateProcessHandler(object sender, ProcessStatusChangedEventArgs e);

        public event UpdateProcessHandler OnStatusChanged;

        public class ProcessStatusChangedEventArgs
        {
            private Constants.EUpdateStatus status;

            public ProcessStatusChangedEventArgs(Constants.EUpdateStatus newStatus)
            {
                status = newStatus;
            }

            public Constants.EUpdateStatus Status
            {
                get { return status; }
            }
        }

        /// <summary>
        /// Counts 200 ms sleeps in the polling loop; startUpdate resets it, and DoWork reads it on
        /// the worker thread for poll spacing and timeouts.
        /// </summary>
        private int updateTicks;

        private string user;
        private string pwd;
        private string baseUrl;
        private string identifier;
        private Constants.EUpdateStatus status;
        private Constants.ECameraChipset chipset;

        public UpdateProcess(Dictionary<string, string> param)
        {
            setParams(param);
            status = Constants.EUpdateStatus.None;
        }

        public string Identifier
        {
            get { return identifier; }
        }

        public Constants.EUpdateStatus Status
        {
            get { return status; }
        }

        /// <summary>
        /// Missing keys leave the matching field unset, so an absent cam_chipset keeps the enum's
        /// default value.
        /// </summary>
        private void setParams(Dictionary<string, string> param)
        {
            if (param.ContainsKey("update_base_url"))
            {
                baseUrl = param["update_base_url"];
            }

            if (param.ContainsKey("cam_user"))
            {
                user = param["cam_user"];
            }

            if (param.ContainsKey("cam_pwd"))
            {
                pwd = param["cam_pwd"];
            }

            if (param.ContainsKey("cam_id"))
            {
                identifier = param["cam_id"];
            }

            if (param.ContainsKey("cam_chipset"))
            {
                try
                {
                    // A name that Enum.Parse rejects is swallowed, and chipset keeps its earlier
                    // value.
                    chipset = (Constants.ECameraChipset)Enum.Parse(typeof(Constants.ECameraChipset), param["cam_chipset"]);
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Stores the status first, so Status already returns it when handlers run; with no
        /// subscribers only the field changes.
        /// </summary>
        private void setUpdateStatus(Constants.EUpdateStatus status)
        {
            this.status = status;
            if (OnStatusChanged != null)
            {
                OnStatusChanged(this, new ProcessStatusChangedEventArgs(status));
            }
        }

        public void startUpdate()
        {
            try
            {
                BackgroundWorker worker = new BackgroundWorker();

                worker.WorkerSupportsCancellation = false;
                worker.WorkerReportsProgress = true;
                worker.DoWork += new DoWorkEventHandler(online_update_DoWork);
                worker.ProgressChanged += new ProgressChangedEventHandler(online_update_ProgressChanged);

                if (!worker.IsBusy)
                {
                    // Reset before each run because the loop bound and the three-minute None check
                    // both read this counter.
                    updateTicks = 0;
                    // DoWork takes only user and pwd from this tuple; it builds URLs from the
                    // instance fields baseUrl and chipset.
                    worker.RunWorkerAsync(new Tuple<string, string, string, Constants.ECameraChipset>(baseUrl, user, pwd, chipset));
                }
            }
            catch (Exception)
            {
                // Failures while setting up or starting the worker are reported at once as
                // DownloadError, on the caller's thread.
                setUpdateStatus(Constants.EUpdateStatus.DownloadError);
            }
        }

        /// <summary>
        /// Returns null for any chipset other than NT9852; getRemoteUpdateUrl below follows the
        /// same rule.
        /// </summary>
        private string getUpdateInfoUrl()
        {
            string url = null;
            switch (chipset)
            {
                case Constants.ECameraChipset.NT9852:
                    url = string.Format("{0}{1}", baseUrl, "/param.cgi?cmd=getupdateinfo");
                    break;
            }
            return url;
        }

        private string getRemoteUpdateUrl()
        {
            string url = null;
            switch (chipset)
            {
                case Constants.ECameraChipset.NT9852:
                    url = string.Format("{0}{1}", baseUrl, "/param.cgi?cmd=doupdate&-type=remote");
                    break;
            }
            return url;
        }

        private Constants.EUpdateStatus parseUpdateState(string response)
        {
            switch (chipset)
            {
                case Constants.ECameraChipset.NT9852:
                    {
                        string updateState = "";

                        // The lookbehind takes the run of letters and underscores right after
                        // state=". For a response holding state="install_error", the match is
                        // install_error, which maps to InstallError.
                        Match m = Regex.Match(response, "(?<=state=\")[_a-zA-Z]*",
                            RegexOptions.IgnoreCase);

                        if (m.Success)
                        {
                            updateState = m.ToString();
                        }

                        // CompareTo is case-sensitive, so only the exact lowercase names map; a
                        // missing or unknown state falls through to None.
                        if (updateState.CompareTo("success") == 0)
                        {
                            return Constants.EUpdateStatus.Success;
                        }
                        else
                        if (updateState.CompareTo("preparing") == 0)
                        {
                            return Constants.EUpdateStatus.Preparing;
                        }
                        else
                        if (updateState.CompareTo("installing") == 0)
                        {
                            return Constants.EUpdateStatus.Installing;
                        }
                        else
                        if (updateState.CompareTo("prepare_error") == 0)
                        {
                            return Constants.EUpdateStatus.PrepareError;
                        }
                        else
                        if (updateState.CompareTo("install_error") == 0)
                        {
                            return Constants.EUpdateStatus.InstallError;
                        }
                        else
                        if (updateState.CompareTo("not_started") == 0)
                        {
                            return Constants.EUpdateStatus.None;
                        }
                    }
                    break;
            }
            return Constants.EUpdateStatus.None;
        }

        private void online_update_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;

            Tuple<string, string, string, Constants.ECameraChipset> arg = (Tuple<string, string, string, Constants.ECameraChipset>)e.Argument;

            string user = arg.Item2;
            string pwd = arg.Item3;

            try
            {
                string updateInfoUrl = getUpdateInfoUrl();

                // This first read of the current state decides whether the update command must be
                // sent.
                WebResponse res = NetworkManager.Instance.syncHttpRequest(updateInfoUrl, user, pwd, Constants.HTTP_REQUEST_TIMEOUT);

                string resp = NetworkManager.Instance.readResponseStream(res.GetResponseStream());
                if (resp == null)
                {
                    throw new Exception("readResponseStream of getUpdateInfo failed!");
                }

                Constants.EUpdateStatus status = parseUpdateState(resp);

                // Not started or a previous failure means a new update is requested; Preparing,
                // Installing or Success skip straight to polling.
                if ((status == Constants.EUpdateStatus.None)||
                    (status == Constants.EUpdateStatus.DownloadError)||
                    (status == Constants.EUpdateStatus.InstallError)||
                    (status == Constants.EUpdateStatus.PrepareError)||
                    (status == Constants.EUpdateStatus.Forbidden))
                {
                    string remoteUpdateUrl = getRemoteUpdateUrl();

                    res = NetworkManager.Instance.syncHttpRequest(remoteUpdateUrl, user, pwd, Constants.HTTP_REQUEST_TIMEOUT);
                    resp = NetworkManager.Instance.readResponseStream(res.GetResponseStream());
                    // The reply must contain "200" to count as accepted. A reply containing "219"
                    // is reported as Forbidden, and DoWork returns without polling. Any other
                    // reply throws and ends as InstallError.
                    if ((resp == null) || (resp.Contains("200")==false))
                    {
                        if ((resp != null) && resp.Contains("219"))
                        {
                            worker.ReportProgress(0, Constants.EUpdateStatus.Forbidden);
                            return;
                        }
                        else
                        {
                            throw new Exception("Not received 200 OK for doRemoteUpdate!");
                        }
                    }
                    else
                    {
                        worker.ReportProgress(0, Constants.EUpdateStatus.Downloading);
                    }
                }

                // The bound is 5*60*30 = 9000 ticks; at 200 ms of sleep per tick that is 1800 s,
                // about 30 minutes plus request time.
                while (updateTicks < (5 * 60 * 30))
                {
                    Thread.Sleep(200);
                    // Polls on every 30th tick, that is every 6 s of sleep, with the first poll
                    // after the first 200 ms sleep.
                    if (((updateTicks % 30) == 0) || (updateTicks == 0))
                    {
                        res = NetworkManager.Instance.syncHttpRequest(updateInfoUrl, user, pwd, Constants.HTTP_REQUEST_TIMEOUT);
                        resp = NetworkManager.Instance.readResponseStream(res.GetResponseStream());
                        if (resp == null)
                        {
                            throw new Exception("readResponseStream of getUpdateInfo failed!");
                        }

                        status = parseUpdateState(resp);

                        // Every poll is reported, so subscribers may see the same state
                        // repeatedly.
                        worker.ReportProgress(0, status);

                        if ((status == Constants.EUpdateStatus.Success) ||
                            (status == Constants.EUpdateStatus.DownloadError) ||
                            (status == Constants.EUpdateStatus.PrepareError) ||
                            (status == Constants.EUpdateStatus.InstallError) ||
                            (status == Constants.EUpdateStatus.Forbidden))
                        {
                            break;
                        }
                        else if ((status == Constants.EUpdateStatus.None) && (updateTicks >= (30 * 30)))
                        {
                            // If the camera still reports not started at tick 900 or later, which
                            // is 180 s of sleep, the run ends as DownloadError.
                            worker.ReportProgress(0, Constants.EUpdateStatus.DownloadError);
                            break;
                        }
                    }

                    updateTicks += 1;
                }

                // the time limit was reached while the camera was still preparing or installing
                if (updateTicks >= (5 * 60 * 30))
                {
                    // A last polled state of Preparing gives PrepareError; any other gives
                    // InstallError.
                    worker.ReportProgress(0, (status == Constants.EUpdateStatus.Preparing) ? Constants.EUpdateStatus.PrepareError : Constants.EUpdateStatus.InstallError);
                }
            }
            catch (Exception)
            {
                // Any exception, including a null reply or a rejected update command, is reported
                // as InstallError.
                worker.ReportProgress(0, Constants.EUpdateStatus.InstallError);
            }
        }


        /// <summary>
        /// Runs in the synchronization context the worker was started from, so when startUpdate is
        /// called on the UI thread, status and OnStatusChanged are updated there.
        /// </summary>
        private void online_update_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // States that are not EUpdateStatus are ignored, and exceptions thrown by
            // OnStatusChanged handlers are swallowed here.
            try
            {
                if (e.UserState is Constants.EUpdateStatus)
                {
                    setUpdateStatus((Constants.EUpdateStatus)e.UserState);

                }
            }
            catch (Exception) { }
        }
    }
}
