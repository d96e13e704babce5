using System;
using System.Collections.Generic;

namespace GalteRo
{
    /// <summary>
    /// Process-wide singleton that holds at most one UpdateProcess per camera id in updateDict
    /// until that process reaches a final status.
    /// </summary>
    internal class UpdateManager
    {
        #region Singleton Methods

        /// <summary>
        /// Syncronisation root for safety implementations
        /// </summary>
        private static object syncRoot = new Object();

        /// <summary>
        /// Only one update is allowed to be run at once - Currently not in use as independent updates do not need a sequential process
        /// </summary>
        private static bool exclusiveUpdate = false;

        /// <summary>
        /// Instance of the updatemanager if exists, otherwise null
        /// </summary>
        private static volatile UpdateManager instance = null;

        /// <summary>
        /// Dictionary containing a list of active downloads if exists
        /// </summary>
        private static Dictionary<string, object> updateDict = null;

        /// <summary>
        /// Instance of a manager, which globally handles downloads and updates for devices
        /// </summary>
        public static UpdateManager Instance
        {
            get
            {
                // Double-checked locking. Because instance is volatile, the unlocked first read
                // sees a fully built object.
                if (instance == null)
                {
                    lock (UpdateManager.syncRoot)
                    {
                        if (UpdateManager.instance == null)
                            UpdateManager.instance = new UpdateManager();
                    }
                }
                return instance;
            }
        }

        public delegate void UpdateManagerHandler(object sender, StatusChangedEventArgs e);
        public event UpdateManagerHandler OnStatusChanged;

        /// <summary>
        /// Initializes the singleton class
        /// </summary>
        private UpdateManager()
        {
            // updateDict is static but created here, so it exists only after Instance has been
            // read once.
            UpdateManager.updateDict = new Dictionary<string, object>();
        }

        /// <summary>
        /// Destructor of the updatemanager class
        /// </summary>
        ~UpdateManager()
        {
            UpdateManager.updateDict = null;
        }

        /// <summary>
        /// Designates if only one update could be started at once
        /// </summary>
        public bool ExclusiveUpdate
        {
            set { UpdateManager.exclusiveUpdate = value; }
            get { return UpdateManager.exclusiveUpdate; }
        }

        /// <summary>
        /// Pushes a new update with the new param dictionary
        /// </summary>
        /// <param name="param">Dictionary with params for the update param["update_path"] or param["update_url"] defines a local or remote file</param>
        public void pushUpdate(Dictionary<string,string> param)
        {
            string identifier;
            // Nothing happens without a "cam_id" entry. A push for an id that is still listed is
            // ignored, which keeps one update per camera; the check is made under the lock.
            lock (UpdateManager.syncRoot)
            {
                if (param.TryGetValue("cam_id", out identifier) && !this.hasActiveUpdate(identifier))
                {
                    UpdateProcess updateProcess = new UpdateProcess(param);
                    // The entry is added and the handler attached before startUpdate runs. The
                    // lock is re-entrant, so a final status raised during start can still remove
                    // the entry on the same thread.
                    UpdateManager.updateDict.Add(identifier, updateProcess);
                    updateProcess.OnStatusChanged += Process_OnStatusChanged;

                    updateProcess.startUpdate();
                }
            }                
        }

        /// <summary>
        /// Tells if there is an active update for the reqeusted device
        /// </summary>
        /// <param name="identifier">Identifier of the device</param>
        /// <returns>true if an update with the requested identifier is in progress</returns>
        public bool hasActiveUpdate(string identifier)
        {
            // A null identifier counts as having no update.
            lock (UpdateManager.syncRoot)
            {
                if (identifier != null && UpdateManager.updateDict.ContainsKey(identifier))
                    return true;
            }
            return false;
        }

        public bool hasUncompleteUpdates()
        {
            lock (UpdateManager.syncRoot)
            {
                foreach(UpdateProcess process in UpdateManager.updateDict.Values)
                {
                    // Success, DownloadError, PrepareError, InstallError and Forbidden are final;
                    // any other status counts as incomplete. This list must match the one in
                    // Process_OnStatusChanged. An empty dictionary gives false.
                    if (process.Status != Constants.EUpdateStatus.Success && process.Status != Constants.EUpdateStatus.DownloadError && process.Status != Constants.EUpdateStatus.PrepareError && process.Status != Constants.EUpdateStatus.InstallError && process.Status != Constants.EUpdateStatus.Forbidden)
                        return true;
                }
            }
            return false;
        }

        #endregion Singleton Methods
        #region Event Handler

        /// <summary>
        /// Capsuled event handler for status change evenst in tje updateprocess
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Process_OnStatusChanged(object sender, UpdateProcess.ProcessStatusChangedEventArgs e)
        {
            UpdateProcess updateProcess = sender as UpdateProcess;

            // Listeners are notified before a finished process is removed, so during the callback
            // hasActiveUpdate still returns true for that id.
            OnStatusChanged?.Invoke(this, new StatusChangedEventArgs(e.Status, updateProcess));

            if (e.Status == Constants.EUpdateStatus.Success || e.Status == Constants.EUpdateStatus.DownloadError || e.Status == Constants.EUpdateStatus.PrepareError || e.Status == Constants.EUpdateStatus.InstallError || e.Status == Constants.EUpdateStatus.Forbidden)
            {
                // Remove finished process
                lock(UpdateManager.syncRoot)
                {
                    // Once the entry is removed, the same camera id can be pushed again.
                    UpdateManager.updateDict.Remove(updateProcess.Identifier);
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// Event class for status changes containing the new status as well as a reference of the process where the change was triggered
    /// </summary>
    public class StatusChangedEventArgs
    {
        /// <summary>
        /// Read-only after construction. root is the process whose status changed.
        /// </summary>
        public StatusChangedEventArgs(Constants.EUpdateStatus newStatus, UpdateProcess root)
        {
            this.status = newStatus;
            this.process = root;
        }

        public Constants.EUpdateStatus Status { get { return this.status; } }
        public UpdateProcess Process { get { return this.process; } }

        #region Private Variables

        private UpdateProcess process;
        private Constants.EUpdateStatus status;

        #endregion

    }
}
