// Stand-in for the outside wizard framework SPS.UI.WinForms.Wizard: the engine that reads the XML
// config, creates the pages and moves between them.
using System;
using System.Collections.Generic;
using System.Xml;

namespace SPS.UI.WinForms.Wizard
{
    /// <summary>One <c>&lt;Page type=".." title=".." description=".."&gt;</c> entry of the config.</summary>
    public class PageInfo
    {
        public string TypeName { get; internal set; }
        public string Title { get; internal set; }
        public string Description { get; internal set; }
        /// <summary>The config element itself (the greeting page shows its inner text).</summary>
        public XmlElement Element { get; internal set; }

        /// <summary>The page, once it has been created.</summary>
        internal object Page;
    }

    /// <summary>
    /// Reads <c>&lt;Wizard title=".."&gt;&lt;Page type=".." title=".." description=".."/&gt;..&lt;/Wizard&gt;</c>,
    /// creates each page when it is first reached and keeps it for going back.
    /// </summary>
    public class WizardEngine<TContext>
    {
        private readonly WizardBase<TContext> m_Wizard;
        private readonly int m_InitialPageNumber;

        public TContext Context { get; private set; }
        public string WizardTitle { get; private set; }
        public List<PageInfo> PageInfos { get; private set; }
        public PageInfo ActivePageInfo { get; private set; }
        public int ActivePageIndex { get { return ActivePageInfo == null ? -1 : PageInfos.IndexOf(ActivePageInfo); } }

        public WizardPageBase<TContext> ActivePage
        {
            get { return ActivePageInfo == null ? null : (WizardPageBase<TContext>)ActivePageInfo.Page; }
        }

        internal WizardEngine(WizardBase<TContext> wizard, TContext context, int initialPageNumber)
        {
            m_Wizard = wizard;
            m_InitialPageNumber = initialPageNumber;
            Context = context;
            WizardTitle = String.Empty;
            PageInfos = new List<PageInfo>();
        }

        public void LoadConfig(XmlDocument config)
        {
            XmlElement root = config.DocumentElement;
            if (root == null || root.Name != "Wizard")
                throw new XmlException("The wizard config has no <Wizard> root element.");

            foreach (PageInfo info in PageInfos)
            {
                IDisposable page = info.Page as IDisposable;
                if (page != null)
                    page.Dispose();
            }
            PageInfos.Clear();
            ActivePageInfo = null;

            WizardTitle = root.GetAttribute("title");
            foreach (XmlNode node in root.ChildNodes)
            {
                XmlElement element = node as XmlElement;
                if (element == null || element.Name != "Page")
                    continue;
                if (String.IsNullOrEmpty(element.GetAttribute("type")))
                    throw new XmlException("A <Page> of the wizard config has no type.");
                PageInfos.Add(new PageInfo
                {
                    TypeName = element.GetAttribute("type"),
                    Title = element.GetAttribute("title"),
                    Description = element.GetAttribute("description"),
                    Element = element
                });
            }

            // Loaded again on a wizard already on screen: show the start page now.
            if (m_Wizard.IsHandleCreated)
                Start();
        }

        /// <summary>Shows the start page (the first one from initialPageNumber not skipped), once.</summary>
        internal void Start()
        {
            if (ActivePageInfo != null || PageInfos.Count == 0)
                return;
            if (m_InitialPageNumber < 0 || m_InitialPageNumber >= PageInfos.Count)
                throw new ArgumentOutOfRangeException("initialPageNumber", m_InitialPageNumber,
                    String.Format("The wizard has {0} pages.", PageInfos.Count));
            int index = FindPage(m_InitialPageNumber, 1);
            if (index >= 0)
                ShowPage(index);
        }

        /// <summary>Goes to the next page not skipped if the active page agrees; true if it moved.</summary>
        public bool MoveNext()
        {
            if (ActivePage == null || !ActivePage.CanGoNextPage())
                return false;
            int index = FindPage(ActivePageIndex + 1, 1);
            if (index < 0)
                return false;
            ShowPage(index);
            return true;
        }

        /// <summary>Goes to the previous page not skipped if the active page agrees; true if it moved.</summary>
        public bool MovePrevious()
        {
            if (ActivePage == null || !ActivePage.CanGoPreviousPage())
                return false;
            int index = FindPage(ActivePageIndex - 1, -1);
            if (index < 0)
                return false;
            ShowPage(index);
            return true;
        }

        private int FindPage(int index, int step)
        {
            for (; index >= 0 && index < PageInfos.Count; index += step)
                if (!GetPage(PageInfos[index]).SkeepMe())
                    return index;
            return -1;
        }

        private WizardPageBase<TContext> GetPage(PageInfo info)
        {
            if (info.Page == null)
            {
                WizardPageBase<TContext> page = (WizardPageBase<TContext>)Activator.CreateInstance(ResolvePageType(info.TypeName), true);
                page.Context = Context;
                page.PageInfo = info;
                info.Page = page;
            }
            return (WizardPageBase<TContext>)info.Page;
        }

        private static Type ResolvePageType(string typeName)
        {
            Type type = typeof(TContext).Assembly.GetType(typeName, false)
                ?? typeof(WizardEngine<TContext>).Assembly.GetType(typeName, false)
                ?? Type.GetType(typeName, false);
            if (type == null)
                throw new TypeLoadException(String.Format("Wizard page type '{0}' was not found.", typeName));
            if (type.IsGenericTypeDefinition)
                type = type.MakeGenericType(typeof(TContext));
            if (!typeof(WizardPageBase<TContext>).IsAssignableFrom(type))
                throw new InvalidCastException(String.Format("Wizard page type '{0}' is not a {1}.", type, typeof(WizardPageBase<TContext>)));
            return type;
        }

        private void ShowPage(int index)
        {
            PageInfo info = PageInfos[index];
            WizardPageBase<TContext> page = GetPage(info);
            bool last = index == PageInfos.Count - 1;

            // Defaults first: the page changes them in Activate.
            m_Wizard.PrevButton.Enabled = index > 0;
            m_Wizard.NextButton.Enabled = !last;
            m_Wizard.FinishButton.Enabled = last;

            ActivePageInfo = info;
            m_Wizard.DisplayPage(page, info, index);
            page.Activate();
            m_Wizard.FocusControl(page.InitialControl ?? (m_Wizard.NextButton.Enabled ? m_Wizard.NextButton : m_Wizard.FinishButton));
        }
    }
}
