/*
 * Shows a flow document in a preview window, prints it on request through the standard print
 * dialog and then closes.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace SoldaNex.Views
{
    /// <summary>
    /// Interaction logic for PrintPreviewDialogBox.xaml
    /// </summary>
    public partial class PrintPreviewDialogBox : Window
    {
        public PrintPreviewDialogBox()
        {
            InitializeComponent();
        }

        private void Print_Click(object sender, RoutedEventArgs e)
        {
            if (DocViewer.Document != null)
            {
                PrintDialog printDialog = new PrintDialog();
                if (printDialog.ShowDialog().GetValueOrDefault())
                {
                    // The viewer's own document is changed in place, so the preview layout changes
                    // too. Pages take the printer's printable area with a 50-unit margin on each
                    // side.
                    FlowDocument doc         = DocViewer.Document;
                    doc.PageHeight           = printDialog.PrintableAreaHeight;
                    doc.PageWidth            = printDialog.PrintableAreaWidth;
                    doc.PagePadding          = new Thickness(50);
                    doc.ColumnGap            = 0;
                    // With the column width equal to the page width and no gap, the document lays
                    // out as a single column.
                    doc.ColumnWidth          = (printDialog.PrintableAreaWidth);
                    IDocumentPaginatorSource idpSource = doc;
                    printDialog.PrintDocument(idpSource.DocumentPaginator,"Doc");
                }
            }
            // The window closes after printing, after a cancelled dialog and when there is no
            // document.
            Close();
        }
    }
}
