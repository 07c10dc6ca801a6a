/*
 * Describes one step of the wizard. It has a fixed name given at construction and two flags,
 * IsCurrent for the shown page and IsComplete for pages before it, which WizardSequence sets when
 * its current page changes.
 */
using System;
using GalaSoft.MvvmLight;

namespace TelveLin.Installer.ViewModel
{
    public class WizardPage
        : ViewModelBase
    {
        #region Constructors

        public WizardPage(string name)
        {
            Name = name;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The setter is private, so the name given to the constructor never changes afterwards.
        /// </summary>
        public string Name
        {
            get { return _name; }
            private set
            {
                if (!String.Equals(_name, value, StringComparison.Ordinal))
                {
                    _name = value;

                    RaisePropertyChanged("Name");
                }
            }
        }

        /// <summary>
        /// Both flags notify only on an actual change. Reassigning the same value while the
        /// sequence recomputes every page raises nothing.
        /// </summary>
        public bool IsComplete
        {
            get
            {
                return _isComplete;
            }
            set
            {
                if (_isComplete == value)
                    return;

                _isComplete = value;

                RaisePropertyChanged("IsComplete");
            }
        }

        public bool IsCurrent
        {
            get
            {
                return _isCurrent;
            }
            set
            {
                if (_isCurrent == value)
                    return;

                _isCurrent = value;

                RaisePropertyChanged("IsCurrent");
            }
        }

        #endregion
        #region Fields

        private string _name;
        bool _isComplete;
        bool _isCurrent;

        #endregion
    }
}
