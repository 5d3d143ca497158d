/*
 * Holds shared enums, delegates and interfaces for the dental applications, with no behaviour of
 * its own. Several enums use bit values that combine: AnchorPositon is marked Flags, and composite
 * members such as ExtDataType.Pointcloud, ExtType.AllSupported and IOMode.ReadWrite are the OR of
 * their parts. Some delegates pass results back through ref or out parameters, and C# requires
 * every out parameter to be assigned before the handler returns.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Input;

namespace DentalConfig
{
    /// <summary>
    /// Each member is a distinct bit in a short, so positions combine; Left | Top is 5, and all
    /// seven bits set is 127.
    /// </summary>
    [Serializable]
    [Flags]
    public enum AnchorPositon : short
    {
        None = 0,
        Left = 1,
        Right = 2,
        Top = 4,
        Bottom = 8,
        InsideMainWindow = 16,
        FromMainWindow = 32,
        CenterHorizontal = 64
    }

    /// <summary>
    /// Explicit values keep each application's number fixed if members are reordered or inserted.
    /// </summary>
    public enum DentalApps
    {
        Default = 0,
        CAD = 1,
        DB = 2,
        Nesting = 3,
        SolverenViewer3D = 4,
        ScanManager = 5,
        ModelCreator = 6,
        PrepInspect = 7,
        ImplantPlanning = 8,
        Ortho = 9,
        OrthoArchive = 10,
        NOCAD = 11,
        ScanFinalizationMode = 12,
        ChairsideCAD = 13,
        ChairsideDB = 14,
        ImplantPlanningDB = 15,
        SurgicalGuide = 16,
        DicomViewerMode = 17,
        StudyModelMode = 18
    }

    public enum DentalNotation
    {
        FDITwoDigit = 0,
        UniversalNumberingSystem = 1,
        Palmer = 2,
        PalmerDigital = 3
    }

    /// <summary>
    /// Unknown is -1, which puts it outside the 0 to 5 range used by Release through
    /// ReleaseCandidate.
    /// </summary>
    public enum DevelopmentState
    {
        Unknown = -1,
        Release = 0,
        Prototype = 1,
        TestVersion = 2,
        AlphaVersion = 3,
        BetaVersion = 4,
        ReleaseCandidate = 5
    }

    public interface ErrorReportingFetchAdditonalExceptionsHelper
    {
        List<Exception> ErrorReportingFetchAdditonalExceptions(int maxExceptionsToFetch);
    }

    /// <summary>
    /// Pointcloud is 6, the OR of PointcloudWithNormals (2) and PointcloudWithoutNormals (4);
    /// AllSupported is 7, which adds Triangulated (1).
    /// </summary>
    public enum ExtDataType
    {
        Unknown = 0,
        Triangulated = 1,
        PointcloudWithNormals = 2,
        PointcloudWithoutNormals = 4,
        Pointcloud = 6,
        AllSupported = 7
    }

    /// <summary>
    /// AllSupported (3) is Open | Closed.
    /// </summary>
    public enum ExtType
    {
        Unknown = 0,
        Open = 1,
        Closed = 2,
        AllSupported = 3
    }

    /// <summary>
    /// Its signature matches ICADWindow.IsFeatureEnabled, so that method can be assigned to this
    /// delegate directly.
    /// </summary>
    public delegate bool FeatureEnabledCheckDelegate(string featureName, out DateTime? ExpiringDate);

    /// <summary>
    /// The flag is passed by ref, so a value set by one handler is seen by the caller and by later
    /// handlers on the same invocation list.
    /// </summary>
    public delegate void HandleHotkeyEventHandler(object sender, Key key, ref bool activateWasHandledFlagToStopProcessing);

    public interface ICADWindow
    {
        void SetNavigationBarContent(object content);
        void RestoreNavigationBarContent();
        object CreateToolsButton();
        object CreateDefaultViewButtons();
        bool IsFeatureEnabled(string featureName, out DateTime? ExpiringDate);
    }

    public interface IDentalToolWindowConfirmOrRequestClosing
    {
        bool ConfirmClosing();
        event RequestClosingEvent RequestClosing;
    }

    public interface IDentalToolWindowDialogResult
    {
        bool? DialogResult { get; }
    }

    internal interface IFeaturePermission
    {
        bool Evaluate();
        bool Negate { get; }
        /// <summary>
        /// JunctionOperator offers only And and Or.
        /// </summary>
        JunctionOperator Operator { get; }
    }

    public interface IHotkeyHandler
    {
        bool HandleHotkey(object sender, Key key);
    }

    /// <summary>
    /// ReadWrite (3) equals Read | Write.
    /// </summary>
    public enum IOMode
    {
        None = 0,
        Read = 1,
        Write = 2,
        ReadWrite = 3
    }

    public interface IUndoRedo
    {
        bool Undo();
        bool Redo();
    }

    internal enum JunctionOperator
    {
        And = 0,
        Or = 1
    }

    /// <summary>
    /// Every handler must assign the out Action before it returns, even if only to null.
    /// </summary>
    public delegate void OnHandleExceptionEventHandler(Exception exc, bool wasHandled, string exceptionString, out Action out_do_thisCustomSaveActionASAP);

    public delegate void OnHandleExceptionGatherAdditionalMetaDataHandler(string errorText, Exception exc, bool? wasHandled, NameValueCollection nv);

    public delegate bool OptionSelectionRequired(int selection);

    public delegate void RequestClosingEvent(UIElement sender);

    public delegate void ScanFinishedEventHandler(string treatmentPath, bool succeeded, string additionalInfo, int option);

    public interface ScannerManager : IDisposable
    {
        event ScannerManagerOnBeforeWritingScanToFile OnBeforeWritingScanToFile;
        event TreatmentChangedEventHandler TreatmentChanged;

        Window SolverenWindow { get; }
        string ScannerName { get; }
        int ScannerManagerVersion1 { get; }
        DevelopmentState? ScannerDevelopmentState { get; }
        bool? IsDesktopScanner { get; }
        Window CADWindow { get; set; }
        DateTime? TrialExpireDate { get; set; }
        object[] ScannerArguments { get; set; }
        string TreatmentPath { get; }
        bool RequiredScansAlreadyExecuted { get; }

        event ScanFinishedEventHandler ScanFinished;

        bool CloseProject(bool askForConfirmation);
        bool LoadProject(string dentalProjectFileName);
        bool AutoConnectToScannerIfRequired();
    }

    public delegate void ScannerManagerOnBeforeWritingScanToFile(string pluginName, string fileName, object ViewerObjectToWrite);

    public delegate void TreatmentChangedEventHandler(string oldDentalProjectFileName, string newDentalProjectFileName);

    public delegate void VisualTreeConfiguratorWalkEventHandler(DependencyObject walkingThisObjectRightNow, bool if_true_started_otherwise_stoped);

    /// <summary>
    /// Because it is a struct with public fields, copies are independent and each field is
    /// serialized; AnchorPosition may hold combined AnchorPositon bits.
    /// </summary>
    [Serializable]
    [welnodor.GenerateXmlSerializerInclude]
    public struct WindowPositionToken
    {
        public int Left;
        public int Top;
        public int Width;
        public int Height;
        public AnchorPositon AnchorPosition;
        public bool maximized;
    }
}
