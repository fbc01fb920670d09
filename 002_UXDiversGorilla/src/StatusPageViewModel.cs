/*
 * Presents the preview coordinator's current errors and warnings to a status screen and lets the
 * user open one or show the page. Every issue property reads the shared Coordinator.Instance
 * singleton on each access instead of caching. The constructor subscribes to four coordinator
 * events, and each funnels into NotifyErrorsChanged, which re-raises the derived properties and
 * drops a selection that is no longer listed. Once the coordinator is about to update the page
 * visually, all four subscriptions are removed, so updates stop for good.
 */
using Xamarin.Forms;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace UXDivers.Gorilla
{
    public class StatusPageViewModel : INotifyPropertyChanged
    {
        #region Fields

        /// <summary>
        /// Enabled state comes from CanShowPage, so it must be re-queried with ChangeCanExecute
        /// whenever coordinator state changes.
        /// </summary>
        readonly Command _showPageCommand;
        private readonly Action<Issue> _showIssue;
        private Issue _selectedIssue;

        #endregion

        public StatusPageViewModel(Action<Issue> showIssue)
        {
            _showPageCommand = new Command(ShowPage, CanShowPage);
            _showIssue = showIssue;
            // These handlers capture this instance, so the singleton keeps the view model alive
            // until BeforeSwitchingToPageHandler removes them.
            Coordinator.Instance.BeforeTargetVisualUpdate += BeforeSwitchingToPageHandler;
            Coordinator.Instance.ProcessingIssuesOccurred += ProcessingIssuesOccurredHandler;
            Coordinator.Instance.TargetChanged += TargetChangedHandler;
            Coordinator.Instance.TargetUpdated += TargetUpdatedHandler;
        }
        public event PropertyChangedEventHandler PropertyChanged;

        #region Public Properties

        public Command ShowCurrentPageCommand
        {
            get { return _showPageCommand; }
        }

        public string PagePath
        {
            get { return Coordinator.Instance.TargetPath; }
        }

        public string Title
        {
            get { return string.Format(SR.StatusPageTitleWithVersion, AssemblyGlobal.VersionBase); }
        }

        public bool ShowGeneralIssues {
            get { return Coordinator.Instance.GeneralIssuesAreVisible; }
            set
            {
                // The filter lives on the coordinator, so every derived property must be re-raised
                // after it changes.
                Coordinator.Instance.GeneralIssuesAreVisible = value;
                NotifyErrorsChanged();
            }
        }

        public bool HasIssues
        {
            get { return IssuesCount > 0; }
        }

        public bool NoIssues
        {
            get { return IssuesCount == 0; }
        }

        public bool HasGeneralIssues
        {
            get
            {
                // Checks the unfiltered lists, so this stays true while general issues are hidden,
                // letting the screen still offer the toggle.
                return Coordinator.Instance.Errors.Any(x => Coordinator.IsGeneralScope(x.scope))
                || Coordinator.Instance.Warnings.Any(x => Coordinator.IsGeneralScope(x.scope));
            }
        }

        public int IssuesCount
        {
            // Enumerates both filtered sequences again on every read.
            get { return ConsideringErrors.Count() + ConsideringWarnings.Count(); }
        }

        public TargetIssuesCollection[] Issues
        {
            get
            {
                var allErrors = ConsideringErrors.ToArray();
                var allWarnings = ConsideringWarnings.ToArray();
                // Counts how many groups are non-empty, e.g. two errors and no warnings gives 1,
                // so the array holds only the errors group at index 0.
                var eitherErrorsOrWarningsCount = (allErrors.Length > 0 ? 1 :0 ) + (allWarnings.Length > 0 ? 1 :0 );
                var targetCollection = new TargetIssuesCollection[eitherErrorsOrWarningsCount];
                var currentTarget = 0;
                if (allErrors.Length > 0)
                {
                    targetCollection[currentTarget++] = new TargetIssuesCollection(IssueType.Errors, allErrors);
                }
                if (allWarnings.Length > 0)
                {
                    // If there are no errors, currentTarget is still 0 and warnings take index 0;
                    // with no issues at all the result is an empty array, not null.
                    targetCollection[currentTarget] = new TargetIssuesCollection(IssueType.Warnings, allWarnings);
                }

                return targetCollection;
            }
        }

        public ImageSource LogoSad
        {
            get { return ImageSource.FromResource(ImageHelper.GetLogoSadResourceForCurrentResolution()); }
        }

        public ImageSource LogoSmile
        {
            get { return ImageSource.FromResource(ImageHelper.GetLogoSmileResourceForCurrentResolution()); }
        }

        #endregion

        public Issue SelectedIssue
        {
            get { return _selectedIssue; }
            set
            {
                if (_selectedIssue != value)
                {
                    _selectedIssue = value;
                    // Clearing the selection raises the change notification but never opens an
                    // issue.
                    if (value != null)
                    {
                        // The callback is queued to the UI thread, so it runs after this setter
                        // returns and after the SelectedIssue change notification.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            _showIssue.Invoke(value);
                        });
                    }
                    RaisePropertyChanged("SelectedIssue");
                }
            }
        }

        #region Private Properties

        private IEnumerable<Issue> ConsideringErrors
        {
            // When general issues are hidden, only issues whose scope is not general are kept; the
            // filter runs lazily on each enumeration.
            get { return Coordinator.Instance.GeneralIssuesAreVisible ?
                    Coordinator.Instance.Errors :
                    Coordinator.Instance.Errors.Where(x => !Coordinator.IsGeneralScope(x.scope));
            }
        }

        private IEnumerable<Issue> ConsideringWarnings
        {
            get
            {
                return Coordinator.Instance.GeneralIssuesAreVisible ?
                     Coordinator.Instance.Warnings :
                     Coordinator.Instance.Warnings.Where(x => !Coordinator.IsGeneralScope(x.scope));
            }
        }

        #endregion

        #region Private Methods

        private void NotifyErrorsChanged()
        {
            RaisePropertyChanged("IssuesCount");
            RaisePropertyChanged("HasIssues");
            RaisePropertyChanged("NoIssues");
            RaisePropertyChanged("Issues");
            RaisePropertyChanged("HasGeneralIssues");
            // Makes bound controls call CanShowPage again so the button follows the coordinator's
            // current state.
            _showPageCommand.ChangeCanExecute();

            var selectedIssue = SelectedIssue;
            // A selection missing from both filtered lists, for example a general issue after
            // general issues are hidden, is cleared so the list never shows a stale selection.
            if (SelectedIssue != null && !ConsideringErrors.Contains(selectedIssue)
                && !ConsideringWarnings.Contains(selectedIssue))
            {
                SelectedIssue = null;
            }
        }

        private void TargetUpdatedHandler(object sender, EventArgs e)
        {
            NotifyErrorsChanged();
        }

        private void TargetChangedHandler(object sender, EventArgs e)
        {
            NotifyErrorsChanged();
            // Only a target change can alter the path, so only this handler raises PagePath.
            RaisePropertyChanged("PagePath");
        }

        private void ProcessingIssuesOccurredHandler(object sender, ProcessingIssuesOccurredEventArgs e)
        {
            NotifyErrorsChanged();
        }

        private void BeforeSwitchingToPageHandler(object sender, TargetUpdatedEventArgs e)
        {
            // Removing all four handlers makes this view model one-shot: after the page is shown
            // it no longer reacts to coordinator events.
            Coordinator.Instance.BeforeTargetVisualUpdate -= BeforeSwitchingToPageHandler;
            Coordinator.Instance.ProcessingIssuesOccurred -= ProcessingIssuesOccurredHandler;
            Coordinator.Instance.TargetChanged -= TargetChangedHandler;
            Coordinator.Instance.TargetUpdated -= TargetUpdatedHandler;
        }

        private void RaisePropertyChanged(string propertyName)
        {
            // Checking for null skips the call when no listener is attached.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        private bool CanShowPage()
        {
            return Coordinator.Instance.CanShowCurrentPage;
        }

        private void ShowPage()
        {
            Coordinator.Instance.ShowCurrentPage();
        }

        #endregion
    }
}
