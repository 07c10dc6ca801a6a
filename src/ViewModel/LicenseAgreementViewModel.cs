/*
 * Holds license texts offered in several languages and lets the user agree to one. Languages and
 * their URLs are registered with AddLanguage. Choosing CurrentLanguage resolves the URL, then
 * either parses cached RTF bytes or downloads them, and produces the FlowDocument exposed as
 * CurrentDocument. While a download runs, the parent's Thinking flag is set, which disables
 * AgreeCommand and any other command that checks it. Agree logs the chosen language and advances
 * the wizard.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using TelveLin.Installer.Model;
using TelveLin.Installer.Utilities;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;

namespace TelveLin.Installer.ViewModel
{
    public class LicenseAgreementViewModel
        : ViewModelBase
    {
        #region Constructors

        public LicenseAgreementViewModel(MainViewModel main)
        {
            Parent = main;

            // Agreeing needs a loaded document. It stays disabled while a license downloads, after
            // a failed download, and when no language is chosen.
            AgreeCommand = new RelayCommand(Agree, () => !Parent.Thinking && CurrentDocument != null);

            Languages = new ObservableCollection<string>();
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Registering a language twice appends it to Languages again but overwrites its URL, so
        /// both entries then load the last URL given.
        /// </summary>
        public void AddLanguage(string language, string url)
        {
            Languages.Add(language);
            _languageURLs[language] = url;
        }

        public void Agree()
        {
            Parent.Log.Info("Agreed to license terms (language: {0})", CurrentLanguage);
            Parent.SyncLog();

            Parent.WizardSequence.GoToNextPage();
        }

        public void ClearLanguages()
        {
            Languages.Clear();
            _languageURLs.Clear();

            // Clearing the language also resets the document. Downloaded texts stay in _documents,
            // so a language re-added with the same URL loads without a new download.
            CurrentLanguage = null;
            CurrentDocument = null;
        }

        #endregion
        #region Fields

        ICommand _agreeCommand;
        ObservableCollection<string> _languages;
        /// <summary>
        /// Raw RTF bytes are cached by URL rather than by language, so two languages sharing one
        /// URL download it only once.
        /// </summary>
        private Dictionary<string, byte[]> _documents = new Dictionary<string, byte[]>();
        FlowDocument _currentDocument;
        string _currentLanguage;
        string _errorMessage;
        private Dictionary<string, string> _languageURLs = new Dictionary<string, string>();
        MainViewModel _parent;

        #endregion
        #region Properties

        public ICommand AgreeCommand
        {
            get { return _agreeCommand; }
            private set
            {
                if (Equals(_agreeCommand, value))
                    return;

                _agreeCommand = value;

                RaisePropertyChanged("AgreeCommand");
            }
        }

        public ObservableCollection<string> Languages
        {
            get { return _languages; }
            private set
            {
                if (Equals(_languages, value))
                    return;

                _languages = value;

                RaisePropertyChanged("Languages");
            }
        }

        public string CurrentLanguage
        {
            get { return _currentLanguage; }
            set
            {
                if (_currentLanguage != value)
                {
                    _currentLanguage = value;

                    RaisePropertyChanged("CurrentLanguage");

                    string url = null;

                    if (_currentLanguage != null)
                        _languageURLs.TryGetValue(_currentLanguage, out url);

                    // Each change clears any earlier download error before the new language is
                    // resolved.
                    ErrorMessage = null;

                    // A null language, or one with no registered URL, shows no document and starts
                    // no download.
                    if (_currentLanguage == null || url == null)
                    {
                        CurrentDocument = null;
                    }
                    else
                    {
                        byte[] rtfData;

                        if (_documents.TryGetValue(url, out rtfData))
                        {
                            // We already have the RTF contents.
                            FlowDocument document = new FlowDocument();

                            using (MemoryStream inputStream = new MemoryStream(rtfData))
                            {
                                // Loading through a TextRange spanning the new empty document
                                // fills it with the parsed RTF. The stream is needed only for the
                                // load.
                                new TextRange(document.ContentStart, document.ContentEnd).Load(inputStream, DataFormats.Rtf);
                            }
                           
                            CurrentDocument = document;
                        }
                        else
                        {
                            // Start downloading the license document now.
                            // Mark ourselves as busy.
                            Parent.Thinking = true;
                            // Clearing the document disables AgreeCommand until the text arrives,
                            // even if another document was showing.
                            CurrentDocument = null;

                            Task.Factory.StartOnThreadPool(() =>
                            {
                                return HttpDownloader.Download(url);
                            }).ContinueOnUI((t) =>
                            {
                                // Thinking is cleared for every outcome, including results for a
                                // language that is no longer selected.
                                Parent.Thinking = false;

                                // A cancelled task sets neither a document nor an error message,
                                // and one for a language no longer selected only caches its result.
                                if (t.Status == TaskStatus.RanToCompletion)
                                {
                                    // The bytes are cached under the URL captured for this
                                    // request. A later selection of the same language then parses
                                    // them without downloading.
                                    _documents[url] = t.Result;
                                    FlowDocument document = new FlowDocument();

                                    using (MemoryStream inputStream = new MemoryStream(t.Result))
                                    {
                                        new TextRange(document.ContentStart, document.ContentEnd).Load(inputStream, DataFormats.Rtf);
                                    }

                                    // Here value is the language this download was started for.
                                    // For example, if English is chosen and then German before the
                                    // English text arrives, the English bytes are cached but value
                                    // is English and _currentLanguage is German, so German's
                                    // document is left alone.
                                    if (_currentLanguage == value)
                                        CurrentDocument = document;
                                }
                                else if (t.Status == TaskStatus.Faulted && _currentLanguage == value)
                                {
                                    ErrorMessage = "The license document could not be loaded. Please verify that your PC has a working internet connection and that your network settings are correct. Contact your network administrator or customer service for assistance.";
                                }
                            });
                        }
                    }

                    RaisePropertyChanged(() => CurrentLanguage);
                }
            }
        }
        
        public FlowDocument CurrentDocument
        {
            get { return _currentDocument; }
            set
            {
                if (Equals(_currentDocument, value))
                    return;

                _currentDocument = value;

                RaisePropertyChanged("CurrentDocument");
            }
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
            set
            {
                if (String.Equals(_errorMessage, value, StringComparison.Ordinal))
                    return;

                _errorMessage = value;

                RaisePropertyChanged("ErrorMessage");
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

        #endregion
    }
}
