/*
 * Singleton wizard navigator. It creates each page lazily on first request, localizes it once and
 * caches it per enum value. It tracks the current page and keeps a stack of the pages left, for
 * Back. Every read or change of this state takes m_locker; GetPage takes it again inside the other
 * locked methods, which works because C# lock is re-entrant for the same thread.
 */
using System.Collections.Generic;
using Setup.Forms.WizardPages;
using Setup.Forms.WizardPages.Base;

namespace Setup.Core
{
    /// <summary>
    /// Wizard navigation: holds the pages, the current one and the way back
    /// </summary>
    public class PageManager
    {
        public enum Pages
        {
            Welcome,
            Reinstall,
            License,
            Folder,
            Profile,
            SmartDiscover,
            Credentials,
            Progress
        }

        private readonly Dictionary<Pages, Page> m_pages = new Dictionary<Pages, Page>();
        private readonly Stack<Pages> m_history = new Stack<Pages>();
        private readonly object m_locker = new object();
        private Pages m_currentPage = Pages.Welcome;
        /// <summary>
        /// Separates the default Welcome from a page that was really shown, so the first
        /// SetCurrentPage call pushes nothing onto the history.
        /// </summary>
        private bool m_currentPageSet;

        private PageManager()
        {
        }

        public static PageManager Instance
        {
            get
            {
                return Nested.instance;
            }
        }

        public Page CurrentPage
        {
            get
            {
                return GetPage(m_currentPage);
            }
        }

        /// <summary>
        /// Switches to the page; the page left is remembered for the Back button
        /// </summary>
        public void SetCurrentPage(Pages page)
        {
            lock (m_locker)
            {
                // Setting the page already shown pushes nothing. So Welcome, Folder, Folder,
                // Profile leaves the history as Welcome then Folder.
                if (m_currentPageSet && m_currentPage != page)
                {
                    m_history.Push(m_currentPage);
                }
                m_currentPage = page;
                m_currentPageSet = true;
            }
        }

        /// <summary>
        /// Returns to the previous page, passing over pages that ask to be skipped on the way back
        /// </summary>
        public void PageHistoryGoBack()
        {
            lock (m_locker)
            {
                // Example: the stack holds Welcome, License, SmartDiscover (top), and
                // SmartDiscover skips back. Its page is popped and skipped, then License is popped
                // and kept as current. The last entry is taken even if it asks to be skipped. With
                // an empty history the current page stays unchanged, and popped pages are not kept
                // for going forward.
                while (m_history.Count > 0)
                {
                    m_currentPage = m_history.Pop();
                    if (m_history.Count == 0 || !GetPage(m_currentPage).SkipBack())
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// All wizard pages (created on first use)
        /// </summary>
        public IEnumerable<Page> AvailablePages()
        {
            List<Page> pages = new List<Page>();
            // Enum.GetValues gives the pages in declaration order, and this creates every page
            // that does not exist yet.
            foreach (Pages page in System.Enum.GetValues(typeof(Pages)))
            {
                pages.Add(GetPage(page));
            }
            return pages;
        }

        private Page GetPage(Pages pageType)
        {
            lock (m_locker)
            {
                Page page;
                if (!m_pages.TryGetValue(pageType, out page))
                {
                    page = CreatePage(pageType);
                    // Localized once, before caching, so later lookups return the page already
                    // translated.
                    page.Localize();
                    m_pages.Add(pageType, page);
                }
                return page;
            }
        }

        private static Page CreatePage(Pages pageType)
        {
            switch (pageType)
            {
                case Pages.Reinstall:
                    return new PageReinstall();
                case Pages.License:
                    return new PageLicense();
                case Pages.Folder:
                    return new PageFolder();
                case Pages.Profile:
                    return new PageProfile();
                case Pages.SmartDiscover:
                    return new PageSmartDiscover();
                case Pages.Credentials:
                    return new PageCredentials();
                case Pages.Progress:
                    return new PageProgress();
                case Pages.Welcome:
                // Welcome shares the default branch, so any value not listed yields a welcome
                // page.
                default:
                    return new PageWelcome();
            }
        }

        private class Nested
        {
            static Nested()
            {
            }

            internal static readonly PageManager instance = new PageManager();
        }
    }
}
