/*
 * Joins several WPF document paginators into one paginator that a print or viewer call can consume
 * as a single document. Child paginators are held in an ordered list, given at construction or
 * through AddPaginator, and that order sets the combined page sequence. PageCount sums the
 * children's counts, and GetPage maps a global zero-based page number onto one child and a page
 * number within it. Null children are skipped when counting and looking up pages, and a missing
 * list reads as empty. The page size is fixed at construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Documents;
using System.Windows.Xps.Serialization;
using System.Windows;


namespace CPSProUI.PrintControls
{
    public class MultiplePaginatorContainer : System.Windows.Documents.DocumentPaginator, System.Windows.Documents.IDocumentPaginatorSource, System.Collections.Generic.IEnumerable<System.Windows.Documents.DocumentPaginator>, System.Collections.IEnumerable
    {
        /// <summary>
        /// Ordered children; stays null until the first AddPaginator call when the size-only
        /// constructor is used.
        /// </summary>
        private List<System.Windows.Documents.DocumentPaginator> m_PaginatorList;
        private System.Windows.Size m_PageSize;

        /// <summary>
        /// Null paginators are ignored, and the list is created on the first add.
        /// </summary>
        public void AddPaginator(System.Windows.Documents.DocumentPaginator thePaginator)
        {
            if (null == thePaginator)
            {
                return;
            }

            if (null == m_PaginatorList)
            {
                m_PaginatorList = new List<System.Windows.Documents.DocumentPaginator>();
            }

            m_PaginatorList.Add(thePaginator);
        }

        public int PaginatorsCount
        {
            get
            {
                if (null == m_PaginatorList)
                {
                    return 0;

                }

                return m_PaginatorList.Count;
            }
        }


        public MultiplePaginatorContainer(List<System.Windows.Documents.DocumentPaginator> paginatorList,
                                          System.Windows.Size pageSize,
                                          Thickness margins)
        {
            // The caller's list is kept by reference, so later AddPaginator calls also append to
            // it.
            m_PaginatorList = paginatorList;
            m_PageSize = pageSize;
            m_Margins = margins;
        }

        public MultiplePaginatorContainer(System.Windows.Size pageSize,
                                          Thickness margins)
        {
            m_PageSize = pageSize;
            m_Margins = margins;
        }

        /// <summary>
        /// Walks the children in order, keeping a running total. With counts 3 and 5 and page 4:
        /// after the first child the total is 3, which is not greater than 4; after the second it
        /// is 8, so the second child's page 4 - 3 = 1 is returned. Page numbers at or past the
        /// total, or an empty list, give null.
        /// </summary>
        public override DocumentPage GetPage(int pageNumber)
        {
            if (null != m_PaginatorList && m_PaginatorList.Count > 0)
            {
                int startPageNum = 0;
                int lastTotal = 0;
                foreach (System.Windows.Documents.DocumentPaginator DOP in m_PaginatorList)
                {
                    if (null == DOP)
                    {
                        continue;
                    }

                    lastTotal = startPageNum;
                    startPageNum += DOP.PageCount;

                    if (startPageNum > pageNumber)
                    {
                        return DOP.GetPage(pageNumber - lastTotal);
                    }
                }
            }

            return null;
        }

        public override bool IsPageCountValid
        {
            get { return true; }
        }

        /// <summary>
        /// Recomputed on each read by summing the child counts, so it includes paginators added
        /// later.
        /// </summary>
        public override int PageCount
        {
            get
            {
                if (null != m_PaginatorList)
                {
                    int totalPageCount = 0;
                    foreach (System.Windows.Documents.DocumentPaginator DOP in m_PaginatorList)
                    {
                        if (null == DOP)
                        {
                            continue;
                        }

                        totalPageCount += DOP.PageCount;
                    }

                    return totalPageCount;
                }
                return 0;
            }
        }

        private System.Windows.Thickness m_Margins = new System.Windows.Thickness(0);

        public override Size PageSize
        {
            get { return m_PageSize; }
            // The size can only be set through a constructor.
            set { throw new NotSupportedException(); }
        }

        public override IDocumentPaginatorSource Source
        {
            get
            {
                return this;
            }
        }

        public DocumentPaginator DocumentPaginator
        {
            get { return this; }
        }

        /// <summary>
        /// Yields the children in page order, including any null entries; an absent list yields
        /// nothing.
        /// </summary>
        public System.Collections.Generic.IEnumerator<System.Windows.Documents.DocumentPaginator> GetEnumerator()
        {
            if (null == m_PaginatorList)
            {
                return Enumerable.Empty<System.Windows.Documents.DocumentPaginator>().GetEnumerator();
            }

            return m_PaginatorList.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

    }
}
