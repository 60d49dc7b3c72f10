/*
 * A serializable record of launcher settings: the data folder path, whether to close when the game
 * launches, and whether rechecking is required. All three properties are DataMembers, so each is
 * serialized.
 */
namespace BelnoFen.Launcher.Core.DAL {
    using System.Runtime.Serialization;
    using System.Windows;

    [DataContract]
    public class LauncherSettings {
        /// <summary>
        /// Builds a new instance on every access, so callers can change it freely. Both flags start
        /// as false.
        /// </summary>
        public static LauncherSettings Default {
            get {
                return new LauncherSettings {
                           DataFolderPath = StringSettings.DefaultValue
                       };
            }
        }

        private string dataFolderPath;

        private bool isAutoCloseWhenGameLaunch;

        private bool isRecheckingRequired;

        [DataMember]
        public string DataFolderPath {
            get {
                return dataFolderPath;
            }

            set {
                dataFolderPath = value;
            }
        }

        [DataMember]
        public bool IsAutoCloseWhenGameLaunch {
            get {
                return isAutoCloseWhenGameLaunch;
            }

            set {
                isAutoCloseWhenGameLaunch = value;
            }
        }

        [DataMember]
        public bool IsRecheckingRequired {
            get {
                return isRecheckingRequired;
            }

            set {
                isRecheckingRequired = value;
            }
        }
    }
}
