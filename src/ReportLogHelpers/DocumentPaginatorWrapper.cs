/*
 * Wraps another WPF paginator to add margins and a header line to each page. The constructor and
 * the PageSize setter give the inner paginator the page size minus twice the margin. GetPage takes
 * the inner page, scales it slightly inward, draws the header with a 1-based page number and
 * offsets everything by the margin. Page count, validity and source pass straight through.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Globalization;

namespace SoldaNex.ReportLogHelpers
{
    public class DocumentPaginatorWrapper : DocumentPaginator
    {
        private Size m_PageSize;
        private Size m_Margin;
        readonly DocumentPaginator m_Paginator;
        private Typeface m_Typeface;
        private string m_Header;

        public DocumentPaginatorWrapper(DocumentPaginator paginator, Size pageSize, Size margin)
        {
            m_PageSize = pageSize;            // Page size for the entire document page
            m_Margin = margin;
            // Set user-defined margins: Actual page-size is smaller from its original size
            m_Paginator = paginator;
            // The margin applies on both sides, so an 800x1000 page with a 50x40 margin gives the
            // inner paginator 700x920.
            m_Paginator.PageSize = new Size(m_PageSize.Width - (margin.Width * 2), m_PageSize.Height - (margin.Height * 2));
        }

        private Rect Move(Rect rect)
        {
            // An empty rect is returned unchanged rather than offset, so an empty box stays empty.
            if (rect.IsEmpty)
            {
                return rect;
            }

            // Shifts the inner page's box into whole-page coordinates, matching the margin
            // translate applied to the visual.
            return new Rect(rect.Left + m_Margin.Width, rect.Top + m_Margin.Height, rect.Width, rect.Height);
        }

        public override DocumentPage GetPage(int pageNumber)
        {
            var page = m_Paginator.GetPage(pageNumber);

            var newPage = new ContainerVisual();
            var titleVisual = new DrawingVisual();
            using (var dc = titleVisual.RenderOpen())
            {
                // Defaults are filled in lazily on each call, so a null set through Typeface or
                // Header falls back to them here.
                if (m_Typeface == null)
                {
                    m_Typeface = new Typeface("Times New Roman");
                }

                if (m_Header == null)
                {
                    m_Header = "Dalrotro Synthesiser RF6000";
                }

                var ft = new FormattedText(m_Header + " Page " + (pageNumber + 1), CultureInfo.CurrentCulture, FlowDirection.LeftToRight, m_Typeface, 14, Brushes.Black, 1.25);
                // A negative y places the header above the content origin, inside the top margin
                // once the page is translated.
                dc.DrawText(ft, new Point(0, -24));
            }

            var targetVisual = new DrawingVisual();
            newPage.Children.Add(targetVisual);
            var containerVisual = new ContainerVisual();
            containerVisual.Children.Add(page.Visual);
            // Scales the content to 95% and offsets it by 2.5% of the content box, which centres
            // it: a width of 400 becomes 380, with 10 on each side.
            containerVisual.Transform = new MatrixTransform(0.95, 0d, 0d, 0.95, 0.025 * page.ContentBox.Width, 0.025 * page.ContentBox.Height);
            newPage.Children.Add(containerVisual);
            newPage.Children.Add(titleVisual);
            newPage.Transform = new TranslateTransform(m_Margin.Width, m_Margin.Height);

            return new DocumentPage(newPage, m_PageSize, Move(page.BleedBox), Move(page.ContentBox));
        }

        public override bool IsPageCountValid => m_Paginator.IsPageCountValid;

        public override int PageCount => m_Paginator.PageCount;

        /// <summary>
        /// The whole page; the inner paginator lays its content out inside the margins.
        /// </summary>
        public override Size PageSize
        {
            get { return m_PageSize; }
            set
            {
                m_PageSize = value;
                m_Paginator.PageSize = new Size(value.Width - (m_Margin.Width * 2), value.Height - (m_Margin.Height * 2));
            }
        }

        public override IDocumentPaginatorSource Source => m_Paginator.Source;

        public Typeface Typeface
        {
            get { return m_Typeface; }
            set { m_Typeface = value; }
        }

        public string Header
        {
            get { return m_Header; }
            set { m_Header = value; }
        }
    }
}
