/*
 * Keeps the ordered list of wizard pages and the current one. It moves forward or back by list
 * position and updates every page's progress flags whenever the current page changes.
 */
using System.Collections.ObjectModel;
using GalaSoft.MvvmLight;

namespace TelveLin.Installer.ViewModel
{
    public class WizardSequence
        : ViewModelBase
    {
        #region Constructors

        public WizardSequence(MainViewModel parent)
        {
            Parent = parent;
            Pages = new ObservableCollection<WizardPage>();
        }

        #endregion

        public bool GoToNextPage()
        {
            int currentIndex = Pages.IndexOf(CurrentPage);

            // Returns false without moving when the current page is not in Pages, or none is set,
            // or it is the last page. For example, with 4 pages, index 3 gives 3 + 1 >= 4.
            if (currentIndex < 0 || currentIndex + 1 >= Pages.Count)
                return false;

            CurrentPage = Pages[currentIndex + 1];
            return true;
        }

        public bool GoToPreviousPage()
        {
            int currentIndex = Pages.IndexOf(CurrentPage);

            // Index 0, and index -1 for a page not in Pages, both stay put.
            if (currentIndex <= 0)
                return false;

            CurrentPage = Pages[currentIndex - 1];
            return true;
        }

        public WizardPage CurrentPage
        {
            get { return _currentPage; }
            set
            {
                if (!ReferenceEquals(_currentPage, value))
                {
                    _currentPage = value;

                    RaisePropertyChanged("CurrentPage");

                    // Pages before the current one are marked complete, and the current one and
                    // those after it incomplete. For pages A, B, C with B current, A is complete
                    // and B and C are not. A page not in Pages leaves every listed page complete
                    // and not current, and only the new page current.
                    bool isFuture = false;

                    foreach (var page in Pages)
                    {
                        if (ReferenceEquals(page, _currentPage))
                            isFuture = true;
                        else
                            page.IsCurrent = false;

                        page.IsComplete = !isFuture;
                    }

                    _currentPage.IsCurrent = true;

                    RaisePropertyChanged(() => CurrentPage);
                }
            }
        }

        public MainViewModel Parent
        {
            get { return _parent; }
            private set
            {
                if (Equals(_parent, value))
                    return;

                _parent = value;

                RaisePropertyChanged("Parent");
            }
        }

        public ObservableCollection<WizardPage> Pages
        {
            get { return _pages; }
            private set
            {
                if (Equals(_pages, value))
                    return;

                _pages = value;

                RaisePropertyChanged("Pages");
            }
        }

        private MainViewModel _parent;
        private ObservableCollection<WizardPage> _pages;
        private WizardPage _currentPage;
    }
}
