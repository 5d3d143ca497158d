using DentalConfig;
using DentalConfig.FileFilters;
using GalaSoft.MvvmLight;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace DentalGUIHelper
{
    /// <summary>
    /// The FilterInfoModel holds the filter list and the current selection in the AnySelected property.
    /// </summary>
    public class FilterInfoModel : ViewModelBase, IProgress<double>
    {
        private Boolean _anySelected = false;
        private FileFilterModel _root = new FileFilterModel();
        public FileFilterModel Root
        {
            get
            {
                return _root;
            }
            set
            {
                _root = value;
                RaisePropertyChanged(() => Root);
            }
        }
        public Boolean AnySelected
        {
            get
            {
                return _anySelected;
            }
        }
        public IEnumerable<FilterGroup> FilterList { get; private set; }
        public String HeaderKeyword { get; private set; }

        public String Header
        {
            get
            {
                if (HeaderKeyword == null) return null;
                return ConfigBase.Translation[HeaderKeyword];
            }
        }

        public String WorkingDir { get; private set; }
        public String ProjectId { get; private set; }

        public List<string> SelectedFiles
        {
            get
            {
                // run off the calling thread, so awaits that resume on a blocked UI thread cannot deadlock
                return Task.Run(() => GetSelectedFiles(Root)).Result;
            }
        }

        public Task<List<string>> SelectedFilesAsync
        {
            get
            {
                return GetSelectedFiles(Root);
            }
        }

        public bool IsSelectionOptional { get; private set; }
        public bool IsRequiredMissing { get; private set; }
        public bool IsAnySelectedAndRequiredMissing { get; private set; }

        //Progress
        /// <summary>
        ///  Raised if the progress report is changed
        /// </summary>
        private double _progress = 0;
        public Double Progress
        {
            get
            {
                return _progress;
            }
            set
            {
                Set(() => Progress, ref _progress, value);
            }
        }

        /// <summary>
        /// The maximum number of progress steps (should be at least 1)
        /// </summary>
        private int _steps = 0;
        public Int32 Steps
        {
            get
            {
                return _steps;
            }
            set
            {
                Set(() => Steps, ref _steps, value);
            }
        }

        /// <summary>
        /// The current processing step (starts with 1)
        /// </summary>
        private int _currStep = 0;
        public Int32 CurrentStep
        {
            get
            {
                return _currStep;
            }
            set
            {
                Set(() => CurrentStep, ref _currStep, value);
            }
        }

        private string _stepId = "";
        public string StepId
        {
            get
            {
                return _stepId;
            }
            set
            {
                Set(() => StepId, ref _stepId, value);
            }
        }

        public void Report(double value)
        {
            Progress = (_currStep - 1) + value;
        }

        public IFilterCustomFunctionHandler CustomFunctionHandler { get; private set; } = null;
        IFilterCustomFunctionService _customFilterService;

        private FilterInfoModel(IEnumerable<FilterGroup> filterList, string headerKeyword, String workingDir, String projectId, bool isSelectionOptional, IFilterCustomFunctionService customFilterService) : this(filterList, headerKeyword, workingDir, projectId, isSelectionOptional, customFilterService, true)
        {
        }

        /// <summary>
        /// Creates a new FilterInfoModel for a given filter list
        /// </summary>
        /// <param name="filterList">The filter groups</param>
        /// <param name="headerKeyword">The i18n keyword for the header to show</param>
        /// <param name="workingDir">The processing directory</param>
        /// <param name="projectId">The id of the directory</param>
        /// <param name="isSelectionOptional">If true you can use next/finish without a selection (FilterInfoModel.AnySelected = false), else you have to select at least one file group.</param>
        private FilterInfoModel(IEnumerable<FilterGroup> filterList, string headerKeyword, String workingDir, String projectId, bool isSelectionOptional, IFilterCustomFunctionService customFilterService, bool wireUp, CancellationToken? ct = null)
        {
            FilterList = filterList;
            HeaderKeyword = headerKeyword;
            WorkingDir = workingDir;
            ProjectId = projectId;
            IsSelectionOptional = isSelectionOptional;
            _customFilterService = customFilterService;
            _ctInit = ct;
            if (wireUp)
            {
                UpdateFilterTree();
                _root.PropertyChanged += _root_PropertyChanged;
                RaiseAnySelected();
            }
        }

        CancellationToken? _ctInit;
        public bool IsInitializationCanceled
        {
            get
            {
                if (_ctInit == null) return false;
                return _ctInit.Value.IsCancellationRequested;
            }
        }

        CancellationTokenSource _ctsSelectedFiles;

        public void CancelSelectedFilesRetrieval()
        {
            _ctsSelectedFiles?.Cancel();
        }

        public bool IsLongRunningTaskRunning { get; private set; } = false;
        private async Task<List<string>> GetSelectedFiles(FileFilterModel ffm)
        {
            try
            {
                Progress = 0;
                CurrentStep = 1;
                StepId = "";
                _ctsSelectedFiles = new CancellationTokenSource();
                Steps = ffm.SelectMany(c => c.Children).Where(c => c.CustomFunctionHandler != null && c.IsChecked == true).Select(c => c.Id).Distinct().Count();
                IsLongRunningTaskRunning = true;
                return await GetSelectedFiles(ffm, new HashSet<string>());
            }
            finally
            {
                IsLongRunningTaskRunning = false;
            }
        }
        private async Task<List<string>> GetSelectedFiles(FileFilterModel ffm, ISet<string> proceededCustomFunctions)
        {
            List<string> files = new List<string>();

            if (ffm != null)
            {
                if (ffm.Part != null && ffm.IsChecked == true)
                {
                    files.Add(ffm.Part.FullFileName);
                }

                if (ffm.CustomFunctionHandler != null && ffm.IsChecked == true
                    && (proceededCustomFunctions == null || !proceededCustomFunctions.Contains(ffm.Id))) //Only one time per entry
                {
                    proceededCustomFunctions.Add(ffm.Id);

                    StepId = ffm.Name;
                    var list = await ffm.CustomFunctionHandler.GetFinalFiles(_ctsSelectedFiles.Token, this);
                    if (_ctsSelectedFiles.IsCancellationRequested) return new List<string>();
                    files.AddRange(list);
                    CurrentStep++;
                }

                if (ffm.Children != null && !ffm.DoNotUseChildrenElementsForSelectedFilesGeneration)
                {
                    foreach (var c in ffm.Children)
                    {
                        if (_ctsSelectedFiles.IsCancellationRequested) return new List<string>();
                        files.AddRange(await GetSelectedFiles(c, proceededCustomFunctions));
                    }
                }
            }
            return files.Distinct().ToList();
        }

        /// <summary>
        /// Creates a new FilterInfoModel for a given filter list
        /// </summary>
        /// <param name="filterList">The filter groups</param>
        /// <param name="workingDir">The processing directory</param>
        /// <param name="projectId">The id of the directory</param>
        public static FilterInfoModel Create(IEnumerable<FilterGroup> filterList, String workingDir, String projectId)
        {
            return Create(filterList, "SelectFiltersToApply", workingDir, projectId, false);
        }

        /// <summary>
        /// Creates a new FilterInfoModel for a given filter list
        /// </summary>
        /// <param name="filterList">The filter groups</param>
        /// <param name="workingDir">The processing directory</param>
        /// <param name="projectId">The id of the directory</param>
        /// <param name="selectionOptional">If true you can use next/finish without a selection (FilterInfoModel.AnySelected = false), else you have to select at least one file group.</param>
        public static FilterInfoModel Create(IEnumerable<FilterGroup> filterList, String workingDir, String projectId, bool selectionOptional)
        {
            return Create(filterList, "SelectFiltersToApply", workingDir, projectId, selectionOptional);
        }

        /// <summary>
        /// Creates a new FilterInfoModel for a given filter list
        /// </summary>
        /// <param name="filterList">The filter groups</param>
        /// <param name="headerKeyword">The i18n keyword for the header to show</param>
        /// <param name="workingDir">The processing directory</param>
        /// <param name="projectId">The id of the directory</param>
        public static FilterInfoModel Create(IEnumerable<FilterGroup> filterList, string headerKeyword, String workingDir, String projectId)
        {
            return Create(filterList, headerKeyword, workingDir, projectId, false);
        }

        /// <summary>
        /// Creates a new FilterInfoModel for a given filter list
        /// </summary>
        /// <param name="filterList">The filter groups</param>
        /// <param name="headerKeyword">The i18n keyword for the header to show</param>
        /// <param name="workingDir">The processing directory</param>
        /// <param name="projectId">The id of the directory</param>
        /// <param name="selectionOptional">If true you can use next/finish without a selection (FilterInfoModel.AnySelected = false), else you have to select at least one file group.</param>
        public static FilterInfoModel Create(IEnumerable<FilterGroup> filterList, string headerKeyword, String workingDir, String projectId, bool selectionOptional)
        {
            return Create(filterList, headerKeyword, workingDir, projectId, selectionOptional, null);
        }
        /// <summary>
        /// Creates a new FilterInfoModel for a given filter list
        /// </summary>
        /// <param name="filterList">The filter groups</param>
        /// <param name="headerKeyword">The i18n keyword for the header to show</param>
        /// <param name="workingDir">The processing directory</param>
        /// <param name="projectId">The id of the directory</param>
        /// <param name="selectionOptional">If true you can use next/finish without a selection (FilterInfoModel.AnySelected = false), else you have to select at least one file group.</param>
        /// <param name="customFilterSerivce">Offers the implementation of custom filter functions</param>
        public static FilterInfoModel Create(IEnumerable<FilterGroup> filterList, string headerKeyword, String workingDir, String projectId, bool selectionOptional, IFilterCustomFunctionService customFilterSerivce)
        {
            return new FilterInfoModel(filterList, headerKeyword, workingDir, projectId, selectionOptional, customFilterSerivce);
        }

        /// <summary>
        /// Creates a new FilterInfoModel for a given filter list
        /// </summary>
        /// <param name="filterList">The filter groups</param>
        /// <param name="headerKeyword">The i18n keyword for the header to show</param>
        /// <param name="workingDir">The processing directory</param>
        /// <param name="projectId">The id of the directory</param>
        /// <param name="selectionOptional">If true you can use next/finish without a selection (FilterInfoModel.AnySelected = false), else you have to select at least one file group.</param>
        /// <param name="customFilterSerivce">Offers the implementation of custom filter functions</param>
        /// <param name="ct">Cancellation token</param>
        /// <returns> The FilterInfoModel</returns>
        public static async Task<FilterInfoModel> CreateAsync(IEnumerable<FilterGroup> filterList, string headerKeyword, String workingDir, String projectId, bool selectionOptional, IFilterCustomFunctionService customFilterSerivce, CancellationToken ct)
        {
            FilterInfoModel filter = new FilterInfoModel(filterList, headerKeyword, workingDir, projectId, selectionOptional, customFilterSerivce, false, ct);
            await filter.WireUpAsync();
            return filter;
        }

        private async Task WireUpAsync()
        {
            await UpdateFilterTreeAsync();
            await Task.FromResult(32);
            if (IsInitializationCanceled) return;
            _root.PropertyChanged += _root_PropertyChanged;
            RaiseAnySelected();
        }

        public void _root_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if ("IsChecked".Equals(e.PropertyName, StringComparison.InvariantCultureIgnoreCase))
            {
                var v = sender as FileFilterModel;
                if (object.ReferenceEquals(_root, v))
                {
                    RaiseAnySelected();
                }
                RaiseIsAnySelectedAndRequiredMissing();
            }
        }

        private void RaiseAnySelected()
        {
            _anySelected = IsSelectionOptional || _root.Children.Any(t => t.IsChecked != false);
            RaisePropertyChanged(() => AnySelected);
        }

        private void RaiseIsAnySelectedAndRequiredMissing()
        {
            IsAnySelectedAndRequiredMissing = _root.Children.Any(t => t.IsChecked != false && t.IsRequiredMissing);
            RaisePropertyChanged(() => IsAnySelectedAndRequiredMissing);
        }

        private void UpdateFilterTree()
        {
            UpdateFilterTreeAsync(false).GetAwaiter().GetResult();
        }
        protected async Task UpdateFilterTreeAsync(bool useAwait = true)
        {
            foreach (FileFilterModel m in _root)
            {
                m.PropertyChanged -= _root_PropertyChanged;
            }
            //Update the tree that represents the filter entries of the DocData set
            _root.Clear();
            IsRequiredMissing = false;
            IsAnySelectedAndRequiredMissing = false;
            foreach (FilterGroup fg in FilterList)
            {
                FilterGroupMatchInfo match = fg.GetMatchingFilesWithRequiredInfo(WorkingDir, ProjectId);

                Dictionary<string, string> referenceList = new Dictionary<string, string>();
                Dictionary<string, Func<IEnumerable<string>, IEnumerable<string>>> referenceFilter = new Dictionary<string, Func<IEnumerable<string>, IEnumerable<string>>>();
                if (fg.MayRequireSplitting && fg.CustomFunctions != null)
                {
                    foreach (var customFunction in fg.CustomFunctions)
                    {
                        var customFunctionHandler = _customFilterService?.GetFilterCustomFunctionHandlerHelper(customFunction.Id);
                        if (customFunctionHandler != null && customFunctionHandler.RequiresExternalInputFile)
                        {
                            var externalFiles = customFunctionHandler.FilterInputFiles(match.OptionalFiles.Union(match.RequiredFiles)).ToList();
                            foreach (string file in externalFiles)
                            {
                                referenceList[file] = customFunctionHandler.GetHumanReadableName(file);
                                referenceFilter[file] = (f) => customFunctionHandler.FilterDependentFiles(file, f);
                            }

                        }
                    }
                }

                if ((referenceList.Count <= 1))
                {
                    FileFilterModel groupHeader = new FileFilterModel(fg.Description);
                    _root.Add(groupHeader);
                    //Match nodes
                    await UpdateFilterItemOld(fg, groupHeader, match, useAwait);
                }
                else
                {
                    //Case 1: If more than one external file is present
                    foreach (var reference in referenceList)
                    {
                        var referenceFilterFunction = referenceFilter[reference.Key];
                        var matchNew = match.Clone(referenceList.Keys.ToList(), referenceFilterFunction, reference.Key);


                        FileFilterModel groupHeader = new FileFilterModel(fg.Description + " - " + reference.Value);

                        _root.Add(groupHeader);
                        await UpdateFilterItemOld(fg, groupHeader, matchNew, useAwait);
                    }
                    //Matchnoodes: Offer matches for all external files
                }
            }
            RaisePropertyChanged(() => IsRequiredMissing);
            RaisePropertyChanged(() => IsAnySelectedAndRequiredMissing);
        }
        protected async Task UpdateFilterItemOld(FilterGroup fg, FileFilterModel filterParent, FilterGroupMatchInfo matchInfo, bool useAwait = true)
        {
            filterParent.IsRequiredMissing = matchInfo.RequiredMissing;
            filterParent.IsEnabled = !matchInfo.RequiredMissing;

            IsRequiredMissing |= filterParent.IsRequiredMissing;

            //Files nodes for the optional entries
            foreach (string file in matchInfo.OptionalFiles)
            {
                CreateFileFilterModel(filterParent, file, fg.IsPreselected, false, false);
            }

            //Files nodes for the required entries
            foreach (string file in matchInfo.RequiredFiles)
            {
                CreateFileFilterModel(filterParent, file, fg.IsPreselected, true, false);
            }

            bool isAnyRequiredMissing = false, isAnySelectedAndRequiredMissing = false;
            var ct = _ctInit ?? CancellationToken.None;
            //Add parttypeditors for required editors with custom programms
            if (fg.CustomFunctions != null)
            {
                foreach (FilterCustomFunction cf in fg.CustomFunctions)
                {
                    DentalConfig.FileFilters.IFilterCustomFunctionHandler fp = null;
                    IFilterCustomFunctionHandlerHelper helper = _customFilterService?.GetFilterCustomFunctionHandlerHelper(cf.Id);

                    Func<IEnumerable<string>> f = null;
                    bool FileRequiredMissing = false;
                    List<string> selectableFiles = new List<string>();
                    IEnumerable<string> inputFiles = new List<string>();
                    if (helper != null)
                    {
                        inputFiles = helper.FilterInputFiles(matchInfo.OptionalFiles.Union(matchInfo.RequiredFiles).Distinct());
                        fp = _customFilterService?.GetFilterCustomFunctionHandler(cf.Id, WorkingDir, ProjectId, inputFiles.FirstOrDefault());
                    }
                    else
                    {
                        fp = _customFilterService?.GetFilterCustomFunctionHandler(cf.Id, WorkingDir, ProjectId);
                    }
                    f = fp == null ? null : (Func<IEnumerable<string>>)fp.GetFilesRequired;                    
                    string name = _customFilterService == null ? cf.Id : _customFilterService.GetCustomFunctionIdTranslation(cf.Id);
                    FileFilterModel groupHeader = new FileFilterModel(name);
                    groupHeader.CustomFunctionHandler = fp;
                    groupHeader.DoNotUseChildrenElementsForSelectedFilesGeneration = true;

                    if (f == null)
                    {
                        f = () => new List<string>(); //Does not matter if nonsense is inserted, but this is the robust version
                        FileRequiredMissing |= cf.IsRequired;
                    }

                    foreach (var file in f())
                    {
                        Func<bool> fileExists;
                        if (useAwait)
                        {
                            if (ct.IsCancellationRequested) return;
                            fileExists = () => File.Exists(file);
                            var FileFound = await Task.Run(fileExists);
                            if (ct.IsCancellationRequested) return;
                            if (!FileFound)
                            {
                                FileRequiredMissing |= cf.IsRequired;
                            }
                            else
                            {
                                selectableFiles.Add(file);
                            }
                        }
                        else
                        {
                            fileExists = () => File.Exists(file);
                            if (!fileExists())
                            {
                                FileRequiredMissing |= cf.IsRequired;
                            }
                            else
                            {
                                selectableFiles.Add(file);
                            }
                        }
                    }

                    groupHeader.ShouldHaveChilden = true;

                    groupHeader.PropertyChanged += _root_PropertyChanged;
                    filterParent.Add(groupHeader);

                    groupHeader.IsRequiredMissing = FileRequiredMissing;
                    groupHeader.IsMandatory = cf.IsRequired;
                    groupHeader.ForceSynchronizeItemSelectionChildren = true;

                    IsRequiredMissing |= groupHeader.IsRequiredMissing;
                    filterParent.IsRequiredMissing |= groupHeader.IsRequiredMissing;


                    foreach (string selectableFile in selectableFiles)
                    {
                        CreateFileFilterModel(groupHeader, selectableFile, fg.IsPreselected, true, false).IsMandatory = true;
                    }

                    if (groupHeader.IsRequiredMissing)
                    {
                        groupHeader.IsChecked = false;
                        groupHeader.IsEnabled = false;
                    }
                    else
                    {
                        groupHeader.IsEnabled = groupHeader.Count > 0;
                    }
                    isAnyRequiredMissing |= groupHeader.IsRequiredMissing;
                    isAnySelectedAndRequiredMissing = isAnySelectedAndRequiredMissing || (groupHeader.IsRequiredMissing && (groupHeader.IsChecked ?? true));

                    groupHeader.VerifyCheckState();
                }
            }

            //Matchnode
            if (!matchInfo.HasMatch || matchInfo.RequiredMissing || isAnyRequiredMissing)
            {
                filterParent.IsChecked = false;
                filterParent.IsEnabled = false;

            }
            else
            {
                filterParent.IsChecked = fg.IsPreselected;
            }
            filterParent.VerifyCheckState();

            IsAnySelectedAndRequiredMissing = IsAnySelectedAndRequiredMissing || (filterParent.IsRequiredMissing && (filterParent.IsChecked ?? true)) || isAnySelectedAndRequiredMissing;
        }

        private FileFilterModel CreateFileFilterModel(FileFilterModel parent, string fileName, bool isPreselected, bool required, bool missingRequired)
        {
            var fc = new FileFilterModel(new FileEntry(fileName, isPreselected, required));
            fc.PropertyChanged += _root_PropertyChanged; //Listen for changes and check anyselected
            parent.Add(fc);
            if (missingRequired)
            {
                fc.IsEnabled = false;
                fc.IsChecked = false;
            }
            else
            {
                fc.IsChecked = isPreselected;
                fc.VerifyCheckState();
            }
            return fc;
        }

        public void Reset()
        {
            UpdateFilterTree();
        }
    }
}
