using ESRI.ArcGIS.Geodatabase;

namespace ESRI.Solutions.AdvancedLRS.Core
{
    /// <summary>
    /// Wires the post and delete handlers to the events of the version. A version that raises no
    /// version events (or no version at all) is simply not listened to.
    /// </summary>
    public partial class VersionListener
    {
        private bool _listeningToPost;
        private bool _listeningToDeleteVersion;

        /// <summary>
        /// Starts listening for posts of the version, so its locks are released once it posts.
        /// </summary>
        public void Start()
        {
            var versionEvents = _version as IVersionEvents2_Event;
            if (versionEvents == null || _listeningToPost)
                return;

            versionEvents.OnPost += OnPost;
            _listeningToPost = true;
        }

        /// <summary>
        /// Starts listening for the deletion of the version, so all locks it holds are released.
        /// </summary>
        public void StartDeleteVersionListener()
        {
            var versionEvents = _version as IVersionEvents2_Event;
            if (versionEvents == null || _listeningToDeleteVersion)
                return;

            versionEvents.OnDeleteVersion += OnDeleteVersion;
            _listeningToDeleteVersion = true;
        }

        /// <summary>
        /// Stops every listener this object started.
        /// </summary>
        public void Stop()
        {
            var versionEvents = _version as IVersionEvents2_Event;
            if (versionEvents == null)
                return;

            if (_listeningToPost)
            {
                versionEvents.OnPost -= OnPost;
                _listeningToPost = false;
            }
            if (_listeningToDeleteVersion)
            {
                versionEvents.OnDeleteVersion -= OnDeleteVersion;
                _listeningToDeleteVersion = false;
            }
        }
    }
}
