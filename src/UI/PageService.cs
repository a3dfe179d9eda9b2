/*
 * Drives page navigation. It keeps the current navigation flow, a sequence of page types, along
 * with the page currently shown. It moves between them for the next and previous buttons, the
 * language and device buttons, device disconnects, and the main menu's backup, restore and update
 * entries. Each shown page is resolved in its own child lifetime scope and published to the shared
 * page context. The previous page's scope is disposed only after the new page is in place.
 * Language and device selection can open as side windows that leave the flow where it was.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Controls;
using Autofac;
using Configurator.Device.UI;
using Configurator.Progress.UI;
using Configurator.UI.Language;
using Configurator.UI.Menu;
using Configurator.UI.MessageDialog;
using Configurator.UI.Update;
using Configurator.Backup.UI;

namespace Configurator.UI
{
    /// <summary>
    /// The container registers this as one shared instance under all three interfaces, so every
    /// caller moves the same flow and page state.
    /// </summary>
    public class PageService : IMainMenuFlowNavigator, IFlowNavigator, ICultureChangeListener
    {
        private readonly ILifetimeScope _lifetimeScope;
        private readonly PageContext _pageContext;

        /// <summary>
        /// Holds the shown page together with the scope that owns it, and is null until the first
        /// page is loaded.
        /// </summary>
        private PageReference _currentPage;
        private NavigationFlow _currentFlow;
        /// <summary>
        /// Is not None while a language or device page is shown outside the flow. In that state,
        /// Next and Previous reload the flow's current page instead of moving through the flow.
        /// </summary>
        private SpecialWindow _specialWindow;

        public PageService(ILifetimeScope lifetimeScope, PageContext pageContext)
        {
            this._lifetimeScope = lifetimeScope;
            this._pageContext = pageContext;
        }

        /// <summary>
        /// Builds the starting flow from the two flags and loads its first page. For example,
        /// skipLanguage true and skipDeviceSelection false gives DeviceSelection then MainMenu.
        /// </summary>
        public void Initialize(bool skipLanguage = false, bool skipDeviceSelection = false)
        {
            if (skipLanguage)
            {
                if (skipDeviceSelection)
                {
                    this._currentFlow = NavigationFlow.Create<MainMenu>();
                }
                else
                {
                    this._currentFlow = NavigationFlow.Create<DeviceSelection, MainMenu>();
                }
            }
            else
            {
                if (skipDeviceSelection)
                {
                    this._currentFlow = NavigationFlow.Create<LanguageSelection, MainMenu>();
                }
                else
                {
                    this._currentFlow = NavigationFlow.Create<LanguageSelection, DeviceSelection, MainMenu>();
                }
            }

            LoadCurrentFlowPage();
        }

        public void ChangeDevice()
        {
            // The side window is marked while the flow is left untouched, so a later Next or
            // Previous returns to the flow's current page.
            _specialWindow = SpecialWindow.Device;
            var pageReference = LoadPage(typeof(DeviceSelection));
            var oldPage = _currentPage;
            Navigate(pageReference);
            // The old scope is disposed after Navigate, so the old page has already left the page
            // context when its scope ends.
            oldPage?.LifetimeScope.Dispose();
        }

        public void DeviceDisconnect()
        {
            // Restarts at device selection and drops any side window, whatever flow was running.
            _currentFlow = NavigationFlow.Create<DeviceSelection, MainMenu>();
            _specialWindow = SpecialWindow.None;
            LoadCurrentFlowPage();
        }

        public void ChangeLanguage()
        {
            _specialWindow = SpecialWindow.Language;
            var pageReference = LoadPage(typeof(LanguageSelection));
            var oldPage = _currentPage;
            Navigate(pageReference);
            oldPage?.LifetimeScope.Dispose();
        }

        public async Task NextAsync()
        {
            // A page implementing this hook can veto leaving it by setting Cancel, and then
            // nothing changes.
            if (_currentPage.UI is IBeforeNavigateNext beforeNavigateNext)
            {
                var args = new CancelEventArgs();
                await beforeNavigateNext.BeforeNavigateNextAsync(args);

                if (args.Cancel)
                {
                    return;
                }
            }

            if (_specialWindow == SpecialWindow.None)
            {
                // Past the last page the flow becomes MainMenu alone. For example, Next on
                // MainMenu at the end of the backup flow reloads MainMenu in a one-page flow.
                if (_currentFlow.IsLast)
                {
                    _currentFlow = NavigationFlow.Create<MainMenu>();
                }
                else
                {
                    // Everythin is fine. Change page to page of next flow
                    _currentFlow.Next();
                }
            }

            // This is cleared even when no flow step was taken, so leaving a side window reloads
            // the flow's current page as a fresh instance.
            _specialWindow = SpecialWindow.None;

            LoadCurrentFlowPage();
        }

        /// <summary>
        /// Unlike NextAsync, this consults no page hook, does its work synchronously and returns a
        /// completed task.
        /// </summary>
        public Task PreviousAsync()
        {
            if (_specialWindow == SpecialWindow.None)
            {
                if (_currentFlow.IsFirst)
                {
                    // At the start of a flow the user falls back to MainMenu, except on
                    // DeviceSelection, which is reloaded in place.
                    if (_currentPage == null || _currentPage.UI is DeviceSelection == false)
                    {
                        _currentFlow = NavigationFlow.Create<MainMenu>();
                    }
                }
                else
                {
                    _currentFlow.Previous();
                }
            }

            _specialWindow = SpecialWindow.None;

            LoadCurrentFlowPage();

            return Task.CompletedTask;
        }

        /// <summary>
        /// Each load resolves a new page instance, so returning to a flow step shows fresh page
        /// state.
        /// </summary>
        private void LoadCurrentFlowPage()
        {
            // Load page to go
            var newTargetPage = LoadPage(_currentFlow.Page);

            // Back up old page and dispose it afterwards
            var oldPage = _currentPage;

            Navigate(newTargetPage);

            if (oldPage != null)
            {
                oldPage.LifetimeScope.Dispose();
            }
        }

        /// <summary>
        /// Copies the page's current Title into the stored subtitle and the page context, and does
        /// nothing before the first page is loaded.
        /// </summary>
        public void CultureChanged()
        {
            if (_currentPage == null)
            {
                return;
            }

            _currentPage.SubTitle = _currentPage.UI.Title;
            _pageContext.SubTitle = _currentPage.SubTitle;
        }
        
        #region IMainMenuFlowNavigator

        public void StartBackupFlow()
        {
            // When this methode is called, we in main menu flow for sure
            this._currentFlow = NavigationFlow.Create<BackupConfiguration, Process, MainMenu>();
            LoadCurrentFlowPage();
        }
        
        public void StartRecoverFlow()
        {
            // When this methode is called, we in main menu flow for sure
            this._currentFlow = NavigationFlow.Create<RestoreConfiguration, Process, MainMenu>();
            LoadCurrentFlowPage();
        }

        public void StartUpdateFlow()
        {
            // Like the backup and restore flows, this one ends at MainMenu after the Process page.
            this._currentFlow = NavigationFlow.Create<UpdateBackupConfiguration, Process, MainMenu>();
            LoadCurrentFlowPage();
        }

        #endregion

        #region PageHandling

        private void Navigate(PageReference pageReference)
        {
            // The shared context is updated here, while callers read the old reference before this
            // runs so they can dispose it afterwards.
            _pageContext.CurrentPage = pageReference.UI;
            _pageContext.SubTitle = pageReference.SubTitle;
            _currentPage = pageReference;
        }

        private PageReference LoadPage(Type pageType)
        {
            // A child scope per page lets the page and everything resolved for it be disposed
            // together. The cast throws InvalidCastException if the resolved type is not a Page.
            var lifetimeScope = _lifetimeScope.BeginLifetimeScope();
            var page = (Page)lifetimeScope.Resolve(pageType);
            // The subtitle starts as the page's Title at load time, and CultureChanged refreshes
            // it later.
            return new PageReference
            {
                UI = page,
                LifetimeScope = lifetimeScope,
                SubTitle = page.Title,
            };
        }

        /// <summary>
        /// Ties a shown page to its subtitle and to the lifetime scope that is disposed when the
        /// page is replaced.
        /// </summary>
        private class PageReference
        {
            public Page UI { get; set; }
            public string SubTitle { get; set; }
            public ILifetimeScope LifetimeScope { get; set; }
        }

        private enum SpecialWindow
        {
            None,
            Language,
            Device,
        }

        #endregion
    }
}
