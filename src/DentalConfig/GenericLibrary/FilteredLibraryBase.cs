/*
 * Keeps a filtered view of a generic library and a selection path through levels 0 to MaxLevel,
 * where a subclass's DisplayInformationOfLevel supplies each entry's keyword at each level.
 * UpdateEntries rebuilds the filtered list from the library and the active filters, then
 * re-applies the old selection. Every selection change goes through SetSelectedValueInternal,
 * which checks the value against the options under the levels above and then cascades into the
 * deeper levels via UpdateSubSelections. While change notifications are raised,
 * ignoreFurtherSetters blocks bound setters from writing back. RaiseSelectionChanged compares
 * against the last reported snapshot, fires SelectionChanged, and restores the old selection if a
 * handler cancels.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using DentalConfig.Utils;
namespace DentalConfig.GenericLibrary {
  /// <summary>
  /// T is the entry type. Level 0 is shown as the library, level 1 as the type and level 2 as the
  /// subtype; deeper levels are only reachable through the array-based methods.
  /// </summary>
  public abstract class FilteredLibraryBase<T>:INotifyPropertyChanged,IFilteredLibrary where T:class {
    IGenericLibrary<T> _LibraryToFilter;
    public Type LibraryObjectType{get{return typeof(T);}}
    /// <summary>
    /// A value that is not an IGenericLibrary&lt;T&gt; is stored as null. ActiveFilters is still
    /// null when the constructor assigns this property, so UpdateEntries is skipped here and the
    /// constructor calls it once the filters exist.
    /// </summary>
    public IGenericLibraryBase LibraryToFilter{get{return _LibraryToFilter;}set{
        if(_LibraryToFilter!=null) {
          _LibraryToFilter.PropertyChanged-=LibraryToFilter_PropertyChanged;
        }
        _LibraryToFilter=value as IGenericLibrary<T>;
        if(_LibraryToFilter!=null) {
          _LibraryToFilter.PropertyChanged+=LibraryToFilter_PropertyChanged;
        }
        if(ActiveFilters!=null) {
          UpdateEntries();
        }
      }}
    /// <summary>
    /// A null result means the entry has no value at that level. Entries are grouped and compared
    /// on these results, so equal keywords must come back as equal values.
    /// </summary>
    protected abstract KeywordAndDisplayInformation? DisplayInformationOfLevel(T s,int level);
    List<T> filteredEntries=new List<T>();
    public IEnumerable<T> FilteredEntries{get{return filteredEntries;}}
    /// <summary>
    /// Builds a new list on each read, so callers get a snapshot rather than the live list.
    /// </summary>
    public IList<object> FilteredObjects{get{return filteredEntries.ToList<object>();}}
    public IEnumerable<T> UnfilteredEntries{get{return _LibraryToFilter.Entries;}}
    /// <summary>
    /// AutoSelectFirstSubentries and AutoSelectLastSubentries exclude each other: setting one to
    /// true clears the other.
    /// </summary>
    bool _AutoSelectFirstSubentries;public bool AutoSelectFirstSubentries{get{return _AutoSelectFirstSubentries;}set{_AutoSelectFirstSubentries=value;if(_AutoSelectFirstSubentries) {_AutoSelectLastSubentries=false;}}}
    bool _AutoSelectLastSubentries;public bool AutoSelectLastSubentries{get{return _AutoSelectLastSubentries;}set{_AutoSelectLastSubentries=value;if(_AutoSelectLastSubentries) {_AutoSelectFirstSubentries=false;}}}
    /// <summary>
    /// When a level changes, true keeps the old child value if it is still offered under the new
    /// parent. False clears the child instead.
    /// </summary>
    public bool TryToSelectSameSubValue{get;set;}
    public List<Func<T,bool>> ActiveFilters{get;set;}
    protected int MaxLevel;
    /// <summary>
    /// Indexed by level and sized MaxLevel+1. It is mutated in place by SetSelectedValueInternal
    /// and its cascade.
    /// </summary>
    protected KeywordAndDisplayInformation?[] _SelectedValues;
    public KeywordAndDisplayInformation?[] SelectedValues{get{return _SelectedValues;}}
    /// <summary>
    /// Walks the selection level by level. With selection [A, empty] and an entry whose levels are
    /// A then B, level 0 matches, and level 1 is empty while the entry has a value, so the result
    /// is true only when subSelectionCanBeNull is set. A null or empty selection matches every
    /// entry, and a null value on both sides counts as a match.
    /// </summary>
    bool MatchesSelection(T entry,IList<KeywordAndDisplayInformation?> selection,bool subSelectionCanBeNull) {
      int length=selection==null ? 0 : selection.Count;
      for(var i=0;i<length;i++) {
        var info=DisplayInformationOfLevel(entry,i);
        var selected=selection[i];
        if((!selected.HasValue || String.IsNullOrWhiteSpace(selected.Value.Keyword)) && info.HasValue) {
          return subSelectionCanBeNull && i!=0;
        }
        if(info!=selected) {
          return false;
        }
      }
      return true;
    }
    public IEnumerable<KeywordAndDisplayInformation> CurrentDisplayInformationsOfLevel(IList<KeywordAndDisplayInformation?> selectedOfPreviousLevels) {
      return CurrentDisplayInformationsOfLevel(FilteredEntries,selectedOfPreviousLevels);
    }
    /// <summary>
    /// The next level is the count of the given prefix. The result holds the distinct non-blank
    /// values of the matching entries at that level, in order of first appearance, because GroupBy
    /// keeps first-occurrence order.
    /// </summary>
    public IEnumerable<KeywordAndDisplayInformation> CurrentDisplayInformationsOfLevel(IEnumerable<T> Entries,IList<KeywordAndDisplayInformation?> selectedOfPreviousLevels) {
      int level=selectedOfPreviousLevels==null ? 0 : selectedOfPreviousLevels.Count;
      return Entries.Where(s => MatchesSelection(s,selectedOfPreviousLevels,false)).GroupBy(s => DisplayInformationOfLevel(s,level)).Where(g => g.Key.HasValue).Select(g => g.Key.Value).Where(s => !String.IsNullOrWhiteSpace(s.Keyword));
    }
    public IEnumerable<KeywordAndDisplayInformation> LibraryNames{get{return CurrentDisplayInformationsOfLevel((IList<KeywordAndDisplayInformation?>)null);}}
    /// <summary>
    /// Only a change of the library's Entries property triggers a rebuild.
    /// </summary>
    void LibraryToFilter_PropertyChanged(object sender,PropertyChangedEventArgs e) {
      if(e.PropertyName!=TypeUtils.GetPropertyName(() => _LibraryToFilter.Entries)) {
        return;
      }
      UpdateEntries();
    }
    /// <summary>
    /// The arrays must exist before LibraryToFilter is assigned. UpdateEntries runs last so
    /// filtering starts from an empty filter list.
    /// </summary>
    public FilteredLibraryBase(IGenericLibrary<T> libraryToFilter,int maxLevel) {
      this.MaxLevel=maxLevel;
      _SelectedValues=new KeywordAndDisplayInformation?[MaxLevel+1];
      _lastSelectedValues=new KeywordAndDisplayInformation?[MaxLevel+1];
      LibraryToFilter=libraryToFilter;
      ActiveFilters=new List<Func<T,bool>>();
      TryToSelectSameSubValue=false;
      UpdateEntries();
    }
    /// <summary>
    /// Uses the first level selected values as the prefix. Level 0 passes null, which returns every
    /// library name.
    /// </summary>
    public IEnumerable<KeywordAndDisplayInformation> CurrentDisplayInformationsOfLevel(int level) {
      return CurrentDisplayInformationsOfLevel(level>0 ? _SelectedValues.ToList().GetRange(0,level) : null);
    }
    /// <summary>
    /// If the changed level is now empty, every deeper level is cleared. Otherwise the child level
    /// is set again, which recurses through SetSelectedValueInternal down to MaxLevel.
    /// </summary>
    private void UpdateSubSelections(int changedLevel) {
      if(!_SelectedValues[changedLevel].HasValue || String.IsNullOrWhiteSpace(_SelectedValues[changedLevel].Value.Keyword)) {
        for(var i=changedLevel+1;i<=MaxLevel;i++) {
          _SelectedValues[i]=null;
        }
        return;
      }
      if(changedLevel<MaxLevel) {
        // Passing null clears the child, and that clear cascades to all deeper levels before any
        // auto-selection runs.
        SetSelectedValueInternal(TryToSelectSameSubValue ? _SelectedValues[changedLevel+1] : null,changedLevel+1);
        if(AutoSelectFirstSubentries) {
          if(!_SelectedValues[changedLevel+1].HasValue) {
            // An empty sequence yields the default struct, whose blank keyword is caught by the
            // check below.
            var newValue=this.CurrentDisplayInformationsOfLevel(changedLevel+1).FirstOrDefault();
            if(!String.IsNullOrWhiteSpace(newValue.Keyword)) {
              SetSelectedValueInternal(newValue,changedLevel+1);
            }
          }
        } else if(AutoSelectLastSubentries) {
          if(!_SelectedValues[changedLevel+1].HasValue) {
            var newValue=this.CurrentDisplayInformationsOfLevel(changedLevel+1).LastOrDefault();
            if(!String.IsNullOrWhiteSpace(newValue.Keyword)) {
              SetSelectedValueInternal(newValue,changedLevel+1);
            }
          }
        }
      }
    }
    /// <summary>
    /// Set while PropertyChanged is raised, so bindings that write SelectedType, SelectedSubType or
    /// any internal set during notification are ignored.
    /// </summary>
    bool ignoreFurtherSetters=false;
    /// <summary>
    /// Returns false and clears the level when the value is not among the current options for that
    /// level. A requested non-blank value that is missing sets SelectedNonExistingValues. Clearing
    /// or validly setting level 0 resets that flag, and a clear also forces the next
    /// RaiseSelectionChanged to report a change.
    /// </summary>
    protected virtual bool SetSelectedValueInternal(KeywordAndDisplayInformation? value,int level) {
      if(ignoreFurtherSetters) {
        return false;
      }
      var retVal=true;
      var info=CurrentDisplayInformationsOfLevel(level);
      if(!value.HasValue || !info.Contains(value.Value)) {
        retVal=false;
        _SelectedValues[level]=null;
        if(value.HasValue && !String.IsNullOrWhiteSpace(value.Value.Keyword)) {
          SelectedNonExistingValues=true;
        } else if(level==0 && SelectedNonExistingValues) {
          SelectedNonExistingValues=false;
          _forceSelectionChanged=true;
        }
      } else {
        _SelectedValues[level]=value.Value;
        if(level==0 && SelectedNonExistingValues) {
          SelectedNonExistingValues=false;
        }
      }
      UpdateSubSelections(level);
      return retVal;
    }
    /// <summary>
    /// Sets one level and its cascade, raises the dependent property notifications with setters
    /// blocked, then reports the selection change.
    /// </summary>
    public bool SetSelectedValue(KeywordAndDisplayInformation value,int level) {
      var retVal=SetSelectedValueInternal(value,level);
      try {
        ignoreFurtherSetters=true;
        RaisePropertyChanged("SelectedLibrary");
        RaisePropertyChanged("CurrentTypes");
        RaisePropertyChanged("CurrentSubtypes");
        RaisePropertyChanged("SelectedSubType");
        RaisePropertyChanged("SelectedType");
      } finally {
        ignoreFurtherSetters=false;
      }
      RaiseSelectionChanged();
      return retVal;
    }
    /// <summary>
    /// Levels are applied from 0 upward so each is checked against the parent just set. A failure
    /// does not stop the loop, but the method then returns false. values may hold at most
    /// MaxLevel+1 items.
    /// </summary>
    public bool SetSelectedValues(KeywordAndDisplayInformation?[] values,bool invokeSelectionChanged) {
      var rettemp=true;
      for(var i=0;i<values.Count();i++) {
        if(!SetSelectedValueInternal(values[i],i)) {
          rettemp=false;
        }
      }
      try {
        ignoreFurtherSetters=true;
        RaisePropertyChanged("SelectedLibrary");
        RaisePropertyChanged("CurrentTypes");
        RaisePropertyChanged("CurrentSubtypes");
        RaisePropertyChanged("SelectedSubType");
        RaisePropertyChanged("SelectedType");
      } finally {
        ignoreFurtherSetters=false;
      }
      // False is used when restoring a cancelled selection, so no new SelectionChanged event
      // follows.
      RaiseSelectionChanged(invokeSelectionChanged);
      return rettemp;
    }
    public KeywordAndDisplayInformation? SelectedLibrary
    {
      get{return _SelectedValues[0];}
      set
      {
        // RaiseSelectionChanged sits in finally, so the change is reported even if a notification
        // handler throws.
        try {
          SetSelectedValueInternal(value,0);
          ignoreFurtherSetters=true;
          RaisePropertyChanged("SelectedLibrary");
          RaisePropertyChanged("CurrentTypes");
          RaisePropertyChanged("CurrentSubtypes");
          RaisePropertyChanged("SelectedType");
          RaisePropertyChanged("SelectedSubType");
        } finally {
          ignoreFurtherSetters=false;
          RaiseSelectionChanged();
        }
      }
    }
    bool _IsMixedSelection;
    /// <summary>
    /// Reports a mixed selection only while no library is selected. RaiseSelectionChanged clears it
    /// whenever it reports a change.
    /// </summary>
    public bool IsMixedSelection
    {
      get{
        return SelectedLibrary==null ? _IsMixedSelection : false;
      }
      set{_IsMixedSelection=value;RaisePropertyChanged("IsMixedSelection");}
    }
    bool _IgnoreSelectedInFilter=false;
    /// <summary>
    /// When true, the object selected before a rebuild stays in the filtered list even if filters
    /// reject it, and UpdateEntries leaves the selection as it is.
    /// </summary>
    public bool IgnoreSelectedInFilter
    {
      get{return _IgnoreSelectedInFilter;}
      set{_IgnoreSelectedInFilter=value;RaisePropertyChanged("IgnoreSelectedInFilter");}
    }
    bool _SelectedNonExistingValues=false;
    /// <summary>
    /// True after a non-blank value was requested that the current options did not contain. It
    /// blocks AutoSelectFirstEntry until level 0 is set again or cleared.
    /// </summary>
    public bool SelectedNonExistingValues
    {
      get{return _SelectedNonExistingValues;}
      private set{_SelectedNonExistingValues=value;RaisePropertyChanged("SelectedNonExistingValues");}
    }
    /// <summary>
    /// The level-1 options under the selected library.
    /// </summary>
    public IEnumerable<KeywordAndDisplayInformation> CurrentTypes{get{return CurrentDisplayInformationsOfLevel(new List<KeywordAndDisplayInformation?>(){SelectedLibrary});}}
    public KeywordAndDisplayInformation? SelectedType
    {
      get{
        // Returns null when the hierarchy has no level 1, so the array is never indexed out of
        // range.
        if(MaxLevel<1) {
          return null;
        }
        return _SelectedValues[1];
      }
      set
      {
        if(ignoreFurtherSetters) {
          return;
        }
        try {
          SetSelectedValueInternal(value,1);
          ignoreFurtherSetters=true;
          RaisePropertyChanged("SelectedType");
          RaisePropertyChanged("CurrentSubtypes");
          RaisePropertyChanged("SelectedSubType");
        } finally {
          ignoreFurtherSetters=false;
          RaiseSelectionChanged();
        }
      }
    }
    /// <summary>
    /// The level-2 options under the selected library and type.
    /// </summary>
    public IEnumerable<KeywordAndDisplayInformation> CurrentSubtypes{get{return CurrentDisplayInformationsOfLevel(new List<KeywordAndDisplayInformation?>(){SelectedLibrary,SelectedType});}}
    public KeywordAndDisplayInformation? SelectedSubType
    {
      get{
        if(MaxLevel<2) {
          return null;
        }
        return _SelectedValues[2];
      }
      set
      {
        if(ignoreFurtherSetters) {
          return;
        }
        SetSelectedValueInternal(value,2);
        RaisePropertyChanged("SelectedSubType");
        RaiseSelectionChanged();
      }
    }
    /// <summary>
    /// numLevelsSelectedFromCode is the lowest level stepping may change. numLevelsUserSelectable
    /// sets the deepest level, with -1 meaning MaxLevel. For example, from code 1 and user 2 gives
    /// forLevel 2. The auto-select and same-sub-value flags are changed temporarily and restored in
    /// finally.
    /// </summary>
    public void SelectNext(int numLevelsSelectedFromCode=0,int numLevelsUserSelectable=-1) {
      var oldAutoSelectLastSubentries=AutoSelectLastSubentries;
      var oldAutoSelectFirstSubentries=AutoSelectFirstSubentries;
      var oldTryToSelectSameSubValue=TryToSelectSameSubValue;
      try {
        var forLevel=MaxLevel;
        if(numLevelsUserSelectable>0) {
          forLevel=numLevelsSelectedFromCode+numLevelsUserSelectable-1;
        }
        if(numLevelsUserSelectable<0 || forLevel==MaxLevel) {
          AutoSelectFirstSubentries=true;
        }
        TryToSelectSameSubValue=false;
        // With no single selected object at full depth, selects the first option at the lowest
        // level and lets AutoSelectFirstSubentries fill the deeper levels.
        if(SelectedObject==null && (numLevelsUserSelectable<0 || forLevel==MaxLevel)) {
          var availableoptions=CurrentDisplayInformationsOfLevel(numLevelsSelectedFromCode).ToList();
          if(availableoptions.Count>0) {
            SetSelectedValue(availableoptions[0],numLevelsSelectedFromCode);
          }
          return;
        }
        SelectNextInternal(forLevel,numLevelsSelectedFromCode);
      } finally {
        AutoSelectLastSubentries=oldAutoSelectLastSubentries;
        AutoSelectFirstSubentries=oldAutoSelectFirstSubentries;
        TryToSelectSameSubValue=oldTryToSelectSameSubValue;
      }
    }
    /// <summary>
    /// Advances at the deepest level. With options [x, y] and y selected, the index 1 equals
    /// Count-1, so the parent level steps instead, and auto-selection then picks its first child. A
    /// selected value that is not among the options gives index -1, so the first option is chosen.
    /// </summary>
    private void SelectNextInternal(int level,int minLevel) {
      var availableoptions=CurrentDisplayInformationsOfLevel(level).ToList();
      if(_SelectedValues[level].HasValue) {
        var index=availableoptions.IndexOf(_SelectedValues[level].Value);
        if(index<availableoptions.Count-1) {
          SetSelectedValue(availableoptions[index+1],level);
        } else if(level>minLevel) {
          SelectNextInternal(level-1,minLevel);
        }
      } else {
        if(availableoptions.Count>0) {
          SetSelectedValue(availableoptions[0],level);
        } else if(level>minLevel) {
          SelectNextInternal(level-1,minLevel);
        }
      }
    }
    /// <summary>
    /// Mirrors SelectNext, but uses AutoSelectLastSubentries so that stepping back into a parent
    /// lands on its last child. It does nothing when no single object is selected at full depth.
    /// </summary>
    public void SelectPrevious(int numLevelsSelectedFromCode=0,int numLevelsUserSelectable=-1) {
      var oldAutoSelectLastSubentries=AutoSelectLastSubentries;
      var oldAutoSelectFirstSubentries=AutoSelectFirstSubentries;
      var oldTryToSelectSameSubValue=TryToSelectSameSubValue;
      try {
        var forLevel=MaxLevel;
        if(numLevelsUserSelectable>0) {
          forLevel=numLevelsSelectedFromCode+numLevelsUserSelectable-1;
        }
        if(numLevelsUserSelectable<0 || forLevel==MaxLevel) {
          AutoSelectLastSubentries=true;
        }
        if(SelectedObject==null && (numLevelsUserSelectable<0 || forLevel==MaxLevel)) {
          return;
        }
        AutoSelectFirstSubentries=false;
        TryToSelectSameSubValue=false;
        SelectPreviousInternal(forLevel,numLevelsSelectedFromCode);
      } finally {
        AutoSelectLastSubentries=oldAutoSelectLastSubentries;
        AutoSelectFirstSubentries=oldAutoSelectFirstSubentries;
        TryToSelectSameSubValue=oldTryToSelectSameSubValue;
      }
    }
    /// <summary>
    /// Only steps when the level has a value. At index 0, or when the value is not found, it moves
    /// up one level, stopping at minLevel.
    /// </summary>
    private void SelectPreviousInternal(int level,int minLevel) {
      if(_SelectedValues[level].HasValue) {
        var availableoptions=CurrentDisplayInformationsOfLevel(level).ToList();
        var index=availableoptions.IndexOf(_SelectedValues[level].Value);
        if(index>0) {
          if(availableoptions.Count>0) {
            SetSelectedValue(availableoptions[index-1],level);
          }
        } else if(level>minLevel) {
          SelectPreviousInternal(level-1,minLevel);
        }
      }
    }
    /// <summary>
    /// The getter returns the single filtered entry that matches the full selection, or null when
    /// none or several match. The setter reads every level of the given entry and applies them
    /// together; null or a non-T value clears the library and with it all levels.
    /// </summary>
    public object SelectedObject
    {
      get{
        var matching=FilteredEntries.Where(e => MatchesSelection(e,_SelectedValues.ToList(),false));
        if(matching.Count()>1) {
          return null;
        }
        return matching.FirstOrDefault();
      }
      set
      {
        T entryValue=value as T;
        if(entryValue==null) {
          SelectedLibrary=null;
          return;
        }
        var specValues=new KeywordAndDisplayInformation?[MaxLevel+1];
        for(int i=0;i<=MaxLevel;i++) {
          specValues[i]=DisplayInformationOfLevel(entryValue,i);
        }
        SetSelectedValues(specValues,true);
      }
    }
    /// <summary>
    /// Entries matching the selection where deeper unset levels count as wildcards. Returns null
    /// when no library is selected.
    /// </summary>
    public IList<object> SelectedObjects
    {
      get{
        if(!_SelectedValues[0].HasValue) {
          return null;
        }
        return FilteredEntries.Where(e => MatchesSelection(e,_SelectedValues.ToList(),true)).ToList<object>();
      }
    }
    /// <summary>
    /// Replaces all active filters with the one given.
    /// </summary>
    public void SetFilter(Func<T,bool> filter) {
      ActiveFilters.Clear();
      ActiveFilters.Add(filter);
      UpdateEntries();
    }
    public void AddFilter(Func<T,bool> filter) {
      ActiveFilters.Add(filter);
      UpdateEntries();
    }
    /// <summary>
    /// Removes the delegate by equality, so the same delegate instance that was added must be
    /// passed. With update false, several removals can be batched before one rebuild.
    /// </summary>
    public void RemoveFilter(Func<T,bool> filter,bool update=true) {
      ActiveFilters.Remove(filter);
      if(update) {
        UpdateEntries();
      }
    }
    private void UpdateEntries() {
      // Captured before clearing, because SelectedObject is computed from filteredEntries.
      var oldobj=SelectedObject;
      filteredEntries.Clear();
      foreach(var e in _LibraryToFilter.Entries) {
        if(IgnoreSelectedInFilter && (object)e==oldobj) {
          filteredEntries.Add(e);
        } else if(!ActiveFilters.Any(filter => !filter(e))) {
          filteredEntries.Add(e);
        }
      }
      RaisePropertyChanged("FilteredEntries");
      RaisePropertyChanged("FilteredObjects");
      RaisePropertyChanged("LibraryNames");
      if(!IsMixedSelection && !IgnoreSelectedInFilter) {
        // A copy is needed because SetSelectedValueInternal rewrites _SelectedValues during the
        // loop. The loop stops at the first level no longer offered, which has already been
        // cleared along with its subtree.
        var oldvalues=_SelectedValues.ToArray();
        // A level-0 keyword starting with "__Generic", or an empty level 0, is not carried over;
        // the selection is cleared instead.
        if(oldvalues[0].HasValue && !oldvalues[0].Value.Keyword.StartsWith("__Generic")) {
          for(var i=0;i<oldvalues.Count();i++) {
            if(!SetSelectedValueInternal(oldvalues[i],i)) {
              break;
            }
          }
        } else {
          SetSelectedValueInternal(null,0);
        }
      }
      try {
        ignoreFurtherSetters=true;
        RaisePropertyChanged("CurrentTypes");
        RaisePropertyChanged("CurrentSubtypes");
        RaisePropertyChanged("SelectedType");
        RaisePropertyChanged("SelectedLibrary");
        RaisePropertyChanged("SelectedSubType");
      } finally {
        ignoreFurtherSetters=false;
        // No SelectionChanged event is raised while the selection is mixed.
        if(!IsMixedSelection) {
          RaiseSelectionChanged();
        }
      }
    }
    /// <summary>
    /// Runs only when nothing is selected and no missing value is pending. It prefers the first
    /// library whose keyword does not start with "__Generic" and falls back to the first library of
    /// any kind.
    /// </summary>
    public void AutoSelectFirstEntry() {
      if(SelectedLibrary==null && !_SelectedNonExistingValues) {
        var first=LibraryNames.FirstOrDefault(name => !name.Keyword.StartsWith("__Generic"));
        if(String.IsNullOrWhiteSpace(first.Keyword)) {
          first=LibraryNames.FirstOrDefault();
        }
        if(!String.IsNullOrWhiteSpace(first.Keyword)) {
          SetSelectedValue(first,0);
        }
      }
    }
    protected KeywordAndDisplayInformation?[] _lastSelectedValues;
    bool _forceSelectionChanged=false;
    /// <summary>
    /// Compares each level with the snapshot taken at the last reported change, unless a level-0
    /// clear forced a report.
    /// </summary>
    private bool DidSelectionActuallyChange() {
      if(_forceSelectionChanged) {
        return true;
      }
      for(var i=0;i<=MaxLevel;i++) {
        if(_SelectedValues[i]!=_lastSelectedValues[i]) {
          return true;
        }
      }
      return false;
    }
    public event EventHandler<IFilteredLibraryEventArgs> SelectionChanged;
    public event EventHandler<IFilteredLibraryEventArgs> SelectionChangedAndEventsProcessed;
    /// <summary>
    /// With a WPF Application, handlers are queued on its dispatcher, and Completed runs after they
    /// finish. If any handler set Canceled, the old selection is restored without raising
    /// SelectionChanged again; otherwise SelectionChangedAndEventsProcessed follows. Without an
    /// Application, the same steps run synchronously. With no SelectionChanged handlers, only the
    /// second event fires.
    /// </summary>
    private void InvokeSelectionChanged(IFilteredLibraryEventArgs args) {
      var h=SelectionChanged;
      if(h!=null) {
        if(Application.Current!=null) {
          // Wait until all normal listeners did there job. Hopefully fire and forget ...
          var t=Application.Current.Dispatcher.BeginInvoke(h,this,args);
          // When it was canceled by someone: restore the value, otherwise fire the event 'SelectionChangedAndEventsProcessed'
          t.Completed+=(s,a) => {
            if(args.Canceled) {
              SetSelectedValues(args.OldSelection,false);
            } else {
              var h2=SelectionChangedAndEventsProcessed;
              if(h2!=null) {
                h2(this,args);
              }
            }
          };
        } else {
          h(this,args);
          if(args.Canceled) {
            SetSelectedValues(args.OldSelection,false);
          } else {
            var h2=SelectionChangedAndEventsProcessed;
            if(h2!=null) {
              h2(this,args);
            }
          }
        }
      } else {
        var h2=SelectionChangedAndEventsProcessed;
        if(h2!=null) {
          h2(this,args);
        }
      }
    }
    /// <summary>
    /// The snapshot is replaced before handlers run, so a cancel-restore compares against the new
    /// values and is reported as a change.
    /// </summary>
    protected void RaiseSelectionChanged(bool invokeSelectionChanged=true) {
      if(DidSelectionActuallyChange() || IsMixedSelection) {
        IsMixedSelection=false;
        var oldvalues=_lastSelectedValues;
        _lastSelectedValues=_SelectedValues.ToArray();
        _forceSelectionChanged=false;
        RaisePropertyChanged("SelectedObject");
        RaisePropertyChanged("SelectedObjects");
        if(invokeSelectionChanged) {
          var args=new IFilteredLibraryEventArgs() { OldSelection=oldvalues,NewSelection=_lastSelectedValues };
          InvokeSelectionChanged(args);
        }
      }
    }
    /// <summary>
    /// Compares as sets plus a count check. Duplicates can pass: for example, filtered [a, b]
    /// against [a, a] fails only because b is missing, while filtered [a, a] against [a, b] passes
    /// both checks.
    /// </summary>
    public bool EntriesAreTheSame(IEnumerable<T> entries) {
      if(FilteredEntries.Any(e => !entries.Contains(e))) {
        return false;
      }
      if(FilteredEntries.Count()!=entries.Count()) {
        return false;
      }
      return true;
    }
    public event PropertyChangedEventHandler PropertyChanged;
    /// <summary>
    /// Without an argument, the caller's member name is used.
    /// </summary>
    protected void RaisePropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string pname=null) {
      var h=PropertyChanged;
      if(h!=null) {
        h(this,new PropertyChangedEventArgs(pname));
      }
    }
  }
}
