/*
 * Collects validation issues, each an error or a warning and optionally tied to a file, and turns
 * them into dialog text. Issue objects raise change notifications for data binding, and
 * ToStringExtended renders one issue by placing its severity, an entry label, a bare file name and
 * the message into a format string. The outer class filters its Issues list by severity and by
 * file-specificity. It merges results with the + operator and converts to and from bool, so that a
 * result without errors reads as true. The two dialog properties list general issues first, then
 * file issues under a preamble, and append a tip unless VerboseDialogMessages is set.
 */
using DentalGUIHelper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DentalConfig.GenericLibrary
{
    public class ValidateResult
    {
        public enum Severity
        {
            Error,
            Warning
        }

        public class Issue : INotifyPropertyChanged
        {
            private object _Entry;
            public object Entry
            {
                get { return _Entry; }
                set
                {
                    // Setters notify on every assignment, even when the new value equals the old
                    // one.
                    _Entry = value;
                    RaisePropertyChanged();
                }
            }

            private string _Filename;
            public string Filename
            {
                get { return _Filename; }
                set
                {
                    _Filename = value;
                    RaisePropertyChanged();
                    // IsFileSpecific is derived from Filename, so bound views also need a change
                    // notice for it whenever Filename is set.
                    RaisePropertyChanged("IsFileSpecific");
                }
            }

            private string _Message = "";
            public string Message
            {
                get { return _Message; }
                set
                {
                    _Message = value;
                    RaisePropertyChanged();
                }
            }
            
            private Severity _Severity;
            public Severity Severity
            {
                get { return _Severity; }
                set
                {
                    _Severity = value;
                    RaisePropertyChanged();
                }
            }

            public bool IsFileSpecific
            {
                // Any non-null Filename counts, so an empty string is still file-specific.
                get { return Filename != null; }
            }

            public Issue()
            {
            }

            public Issue(object entry, string filename, string message, Severity severity = Severity.Error)
            {
                Entry = entry;
                Filename = filename;
                Message = message;
                Severity = severity;
            }

            /// <summary>
            /// Leaves Filename null, so the issue is never file-specific.
            /// </summary>
            public Issue(object entry, string message, Severity severity = Severity.Error)
            {
                Entry = entry;
                Message = message;
                Severity = severity;
            }

            public override string ToString()
            {
                return this.ToStringExtended();
            }

            /// <summary>
            /// Placeholders are {0} severity name, {1} entry label, {2} file label and {3} message.
            /// With the defaults, a warning on entry "Crown" in file "C:\d\a.stl" with message
            /// "thin" gives "[Warning] entry 'Crown' file 'a.stl': thin".
            /// </summary>
            public string ToStringExtended(string outputFormat = "[{0}]{1}{2}: {3}", string entryFormat = " entry '{0}'", string fileFormat = " file '{0}'")
            {
                string entryName = "";
                string filename = "";

                if(Entry != null)
                {
                    Type t = Entry.GetType();
                    // The descriptor property is used when the entry's type exposes it, and
                    // ToString is used otherwise.
                    PropertyInfo pi = t.GetProperty("DisplayInformationDescriptorForSelectedWithoutKeywords");
                    if (pi != null)
                    {
                        // A null or non-string value leaves entryName null. It then passes the
                        // empty check below and formats as empty quotes.
                        entryName = pi.GetValue(Entry) as string;
                    }
                    else
                    {
                        entryName = Entry.ToString();
                    }

                    // An empty name drops the entry label entirely instead of printing empty
                    // quotes.
                    if (entryName != "")
                        entryName = String.Format(entryFormat, entryName);
                }

                if (IsFileSpecific)
                {
                    // A placeholder file "?" gets no file label.
                    if (this.Filename != "?")
                    {
                        try
                        {
                            // Only the last path segment is shown. If GetFileName throws on a
                            // malformed path, the name stays empty and the file label is left out.
                            filename = System.IO.Path.GetFileName(this.Filename);
                        }
                        catch(Exception)
                        {

                        }
                    }

                    if (filename != "")
                        filename = String.Format(fileFormat, filename);
                }

                return String.Format(outputFormat, Severity.ToString(), entryName, filename, Message);
            }


            public event PropertyChangedEventHandler PropertyChanged;
            /// <summary>
            /// Assigns the value and notifies only when it differs under the default equality
            /// comparer, and returns whether it changed.
            /// </summary>
            protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
            {
                if (EqualityComparer<T>.Default.Equals(field, value)) return false;
                field = value;
                RaisePropertyChanged(propertyName);
                return true;
            }
            protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
            {
                OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
            }
            protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
            {
                if (PropertyChanged != null)
                    PropertyChanged(this, e);
            }
        }

        public List<Issue> Issues = new List<Issue>();
        /// <summary>
        /// Errors and Warnings exclude file issues, the "And" variants include them, and the File
        /// variants hold only them. Each one is a deferred query, so issues added later still show
        /// up.
        /// </summary>
        public IEnumerable<Issue> Errors { get { return Issues.Where(r => r.Severity == Severity.Error && r.IsFileSpecific == false); } }
        public IEnumerable<Issue> ErrorsAndFileErrors { get { return Issues.Where(r => r.Severity == Severity.Error); } }
        public IEnumerable<Issue> Warnings { get { return Issues.Where(r => r.Severity == Severity.Warning && r.IsFileSpecific == false); } }
        public IEnumerable<Issue> WarningsAndFileWarnings { get { return Issues.Where(r => r.Severity == Severity.Warning); } }
        public IEnumerable<Issue> FileWarnings { get { return Issues.Where(r => r.Severity == Severity.Warning && r.IsFileSpecific == true); } }
        public IEnumerable<Issue> FileErrors { get { return Issues.Where(r => r.Severity == Severity.Error && r.IsFileSpecific == true); } }
        
        /// <summary>
        /// Builds a new result holding a's issues followed by b's, and leaves both operands
        /// unchanged although the Issue objects are shared. The new result has default dialog
        /// strings and formatters, not those of a or b. A null operand throws.
        /// </summary>
        public static ValidateResult operator +(ValidateResult a, ValidateResult b)
        {

            ValidateResult c = new ValidateResult();
            if (a.Issues.Any()) c.Issues.AddRange(a.Issues);
            if (b.Issues.Any()) c.Issues.AddRange(b.Issues);
            return c;
        }

        /// <summary>
        /// A result converts to true when it holds no errors, file errors included. Warnings alone
        /// never make it false.
        /// </summary>
        public static implicit operator bool(ValidateResult vr)
        {
            return (!vr.ContainsErrorsOrFileErrors);
        }
        /// <summary>
        /// true gives an empty result and false gives one general error with a fixed mesh message,
        /// so a bool check can be returned where a ValidateResult is expected.
        /// </summary>
        public static implicit operator ValidateResult(bool b)
        {
            if (!b)
                return new ValidateResult { Issues = new List<Issue>() { new Issue(null, "Something is wrong with the mesh.", Severity.Error) } };
            return new ValidateResult();
        }

        public bool ContainsErrorsOrFileErrors
        {
            get
            {
                return ErrorsAndFileErrors.Any();
            }
        }

        public bool ContainsWarningsOrFileWarnings
        {
            get
            {
                return WarningsAndFileWarnings.Any();
            }
        }

        /// <summary>
        /// When set, the dialog text omits the tip about getting a more detailed description.
        /// </summary>
        public bool VerboseDialogMessages { get; set; }

        public string FileWarningsPreample = "\n\n\nThe following files are containing warnings and may not be suitable for use: \n\n";
        public string FileWarningsPostMessage = "\n\nTip: You can get a detailed warning description when selecting the file(s) again, or enable verbose error in settings menu. \n\n";


        /// <summary>
        /// Both formatters are replaceable per instance and drop the severity. An issue on entry
        /// "Crown" with message "thin" renders as "'Crown' thin", and a file issue renders as "-
        /// 'Crown' file 'a.stl' thin".
        /// </summary>
        public Func<Issue, string> IssueToStringForDialog = (issue) => { return issue.ToStringExtended("{1} {3}", "'{0}'"); };
        public Func<Issue, string> FileIssueToStringForDialog = (issue) => { return issue.ToStringExtended("- {1}{2} {3}", "'{0}'"); };
        public string WarningsAndFileWarningsForDialog
        {
            get
            {
                // General warnings come first. File warnings are appended only when at least one
                // exists, after the preamble.
                string warnings = Warnings.ToStringFormated("\n\n", "", "", IssueToStringForDialog);
                if (FileWarnings.Any())
                {
                    warnings += FileWarningsPreample;
                    warnings += FileWarnings.ToStringFormated("\n", "", "", FileIssueToStringForDialog);
                    if (!VerboseDialogMessages)
                    {
                        warnings += FileWarningsPostMessage;
                    }
                }
                return warnings;
            }
        }

        public string FileErrorsPreample = "\n\n\nThe following files are containing errors and is not suitable for use: \n\n";
        public string FileErrorsPostMessage = "\n\nTip: You can get a detailed error description when selecting the file(s) again, or enable verbose error in settings menu. \n\n";
        public string ErrorsAndFileErrorsForDialog
        {
            get
            {
                // The same layout as the warning text, using the error-specific preamble and tip.
                string errors = Errors.ToStringFormated("\n\n", "", "", IssueToStringForDialog);
                if (FileErrors.Any())
                {
                    errors += FileErrorsPreample;
                    errors += FileErrors.ToStringFormated("\n", "", "", FileIssueToStringForDialog);
                    if (!VerboseDialogMessages)
                    {
                        errors += FileErrorsPostMessage;
                    }
                }
                return errors;
            }
        }
    }
}
