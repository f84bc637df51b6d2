/*
 * Declares the settings contract the core reads and writes: search paths and category name lists,
 * tutorial and first-run flags, server and app identity strings, upload and notification choices,
 * face-detection tuning values, and storage and queue credentials. Callers get both read access
 * and, for most members, write access through the same interface.
 */
using System;
using System.Collections.Generic;
namespace Zalmeto.Core.Plugins.Configuration
{
    public interface IConfiguration
    {
        /// <summary>
        /// PhotoSearchPaths has a setter but DefaultPhotoSearchPaths does not, so only the active
        /// list can be swapped for a new collection; a get-only collection property still hands out
        /// the collection object itself.
        /// </summary>
        ICollection<string> PhotoSearchPaths { get; set; }
        ICollection<string> DefaultPhotoSearchPaths { get; }
        ICollection<string> DefaultHeurisitcsChain { get; }
        ICollection<string> EventCategoryNames { get; }
        ICollection<string> PlaceCategoryNames { get; }
        ICollection<string> PersonCategoryNames { get; }
        ICollection<string> LargeClusterBreakUpNames { get; }
        ICollection<string> LargeClusterBreakUpNamesRegex { get; }
        string AppDataPath { get; }
        bool IsGreenField { get; set; }
        bool ShowTradeTutorial { get; set; }
        bool ShowGetMoreTutorial { get; set; }
        bool ShowFirstTimeTradeCompleteTutorial { get; set; }
        bool ShowFirstTimeSetupDialog { get; set; }
        bool ShowAlbumTutorial { get; set; }
        bool ShowFirstPhotoTutorial { get; set; }
        bool ShowShareTutorial { get; set; }
        bool ShowBackupTutorial { get; set; }
        bool ShowPhotoExchangeTutorial { get; set; }
        bool ShowContactsTutorial { get; set; }
        bool ShowSortTutorial { get; set; }
        bool ShowPhotoGalleryTutorial { get; set; }
        bool ShowFirstPhotoClickTutorial { get; set; }
        bool ShowNavigationTutorial { get; set; }
        bool UsedTokenLoginSuccess { get; set; }
        bool MeFinderSetupComplete { get; set; }
        bool ShowFirstTimeInviteContacts { get; set; }
        bool MeFinderBackgroundEnabled { get; set; }
        bool DelayUpdate { get; set; }
        string ZalmetoServerUrl { get; }
        string ZeusServerUrl { get; }
        string AppId { get; }
        string AppType {get;}
        string AppVer { get; }
        string DeviceId { get; }
        string AutoUploadType { get; set; }
        string AppAutoStartType { get; set; }
        string NotificationShowType { get; set; }
        string UploadRateType { get; set; }
        /// <summary>
        /// UploadRateLimit is a string rather than a number, so any numeric use of it needs parsing
        /// and a plan for text that does not parse.
        /// </summary>
        string UploadRateLimit { get; set; }
        bool EmailNotification { get; set; }
        string GoogleAnalyticsTrackingID { get; }
        string FaceClassifierCascadeFile { get; }
        string EyeClassifierCascadeFile { get; }
        string EyeGlassesClassifierCascadeFile { get; }
        bool UseWifiOnly { get; set; }
        bool AutoUpload { get; set; }
        bool PushNotificationEnabled { get; set; }
        int DefaultTab { get; set; }
        double MeFinderThreshold { get; set; }
        double MeFinderThresholdTwo { get; set; }
        /// <summary>
        /// ResetTutorials is the only method on this interface; every other member is a property.
        /// </summary>
        void ResetTutorials();
        /// <summary>
        /// These timestamps are non-nullable DateTime, so "never happened" has to be represented by
        /// some DateTime value rather than null.
        /// </summary>
        DateTime LastTradeMessageTime { get; set; }
        DateTime LastContactPollTime { get; set; }
        bool DebugModeEnabled { get; set; }
        string TrainingImagesFolder { get; set; }
        string TestImagesFolder { get; set; }
        string DebugFaceFingerprintFile { get; set; }
        /// <summary>
        /// ScaleFactor, MinNeighbors, MinWidth and MinHeight have no setters, unlike the MeFinder
        /// thresholds, so face-detection tuning cannot be changed through this interface.
        /// </summary>
        double ScaleFactor { get; }
        int MinNeighbors { get; }
        int MinWidth { get; }
        int MinHeight { get; }
        string SavePhotoDirectory { get; set; }
        /// <summary>
        /// Storage and queue credentials are settable strings on the same interface as the UI
        /// flags, so any holder of an IConfiguration can read and overwrite them.
        /// </summary>
        string S3AccessKey { get; set; }
        string S3SecretKey { get; set; }
        string S3Bucket { get; set; }
        string SqsAccessKey { get; set; }
        string SqsSecretKey { get; set; }
        string SqsServiceUrl { get; set; }
        string SqsArn { get; set; }
        bool UseStrictFaceDetection { get; set; }
        DateTime NewFriendRequestTimeStamp { get; set; }
    }
}
