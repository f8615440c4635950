/*
 * Lazily creates one post item in the temporary folder and hands the same item to every caller
 * from then on. The singleton is built when Instance is first read, and the item when PostItem is
 * first read, under the instance lock.
 */
using Outlook = Microsoft.Office.Interop.Outlook;

namespace Zaltavex.OutlookConnectorAddIn.Sessions
{
    /// <summary>
    /// A scratch post item in the temporary folder, used to convert bodies between RTF and HTML.
    /// </summary>
    public class TempPostItem
    {
        private readonly object m_locker = new object();
        private Outlook.PostItem m_postItem;

        private TempPostItem()
        {
        }

        public static TempPostItem Instance
        {
            get { return Nested.instance; }
        }

        public Outlook.PostItem PostItem
        {
            get
            {
                lock (m_locker)
                {
                    if (m_postItem == null)
                    {
                        m_postItem = (Outlook.PostItem)RootObjectsManagerOOM.Instance.TempFolder.Items.Add(Outlook.OlItemType.olPostItem);
                    }
                    return m_postItem;
                }
            }
        }

        private class Nested
        {
            /// <summary>
            /// The empty static constructor keeps the type from being marked beforefieldinit, so
            /// the instance is created only when Instance is first read.
            /// </summary>
            static Nested()
            {
            }

            internal static readonly TempPostItem instance = new TempPostItem();
        }
    }
}
