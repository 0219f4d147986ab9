// A paginator that puts a header and a footer model on every page of a flow document.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace netExtensionLib.Xps
{
    /// <summary>
    /// HeaderText is static, so every header shows the same text, including the fresh instance
    /// GetPage makes for each page. Set it before pages are requested.
    /// </summary>
    public class BaseHeaderModel
    {
        public static string HeaderText { get; set; }

        public override string ToString() => HeaderText ?? string.Empty;
    }

    /// <summary>
    /// GetPage sets PageNumber on a new footer for each page. With no DataTemplate, ToString shows
    /// the bare number.
    /// </summary>
    public class BaseFooterModel
    {
        public int PageNumber { get; set; }

        public override string ToString() => PageNumber.ToString();
    }

    /// <summary>
    /// Header and footer sit in the document's top and bottom page padding; a DataTemplate for the
    /// model's type found from resourceOwner shows it, otherwise its text does.
    /// </summary>
    public class HeaderFooterPaginator<THeader, TFooter> : DocumentPaginator
        where THeader : new()
        where TFooter : BaseFooterModel, new()
    {
        private readonly int _firstPageNumber;
        private readonly FlowDocument _document;
        private readonly FrameworkElement _resourceOwner;
        /// <summary>
        /// This is the document's own paginator. This class wraps its pages and forwards page
        /// count, size and source to it unchanged.
        /// </summary>
        private readonly DocumentPaginator _inner;

        public HeaderFooterPaginator(int firstPageNumber, FlowDocument document, FrameworkElement resourceOwner)
        {
            _firstPageNumber = firstPageNumber;
            _document = document;
            _resourceOwner = resourceOwner;
            _inner = ((IDocumentPaginatorSource)document).DocumentPaginator;
        }

        public override DocumentPage GetPage(int pageNumber)
        {
            var page = _inner.GetPage(pageNumber);
            var visual = new ContainerVisual();
            // The original page visual is added first, so the header and footer, added after it,
            // draw on top.
            visual.Children.Add(page.Visual);
            var padding = _document.PagePadding;
            // The bands span the text width between the left and right padding. For example, an
            // 816-wide page with 96 padding on each side gives 624.
            var width = page.Size.Width - padding.Left - padding.Right;
            visual.Children.Add(Place(new THeader(), padding.Left, 0, width, padding.Top));
            // pageNumber is zero-based, so with firstPageNumber 1 the first page's footer shows 1
            // and the third page's shows 3.
            visual.Children.Add(Place(new TFooter { PageNumber = _firstPageNumber + pageNumber }, padding.Left, page.Size.Height - padding.Bottom, width, padding.Bottom));
            return new DocumentPage(visual, page.Size, page.BleedBox, page.ContentBox);
        }

        private Visual Place(object model, double left, double top, double width, double height)
        {
            // With a null resourceOwner or no DataTemplate keyed by the model's runtime type,
            // ContentTemplate is null and the model's ToString text is shown.
            var presenter = new ContentControl
            {
                Content = model,
                ContentTemplate = _resourceOwner?.TryFindResource(new DataTemplateKey(model.GetType())) as DataTemplate,
                Width = width,
                FontFamily = _document.FontFamily,
                FontSize = _document.FontSize,
                HorizontalContentAlignment = HorizontalAlignment.Center
            };
            presenter.Measure(new Size(width, height));
            // Centres the presenter vertically in its band. A 96-high top band and a header
            // measured 20 high give a top of 38.
            presenter.Arrange(new Rect(left, top + (height - presenter.DesiredSize.Height) / 2, width, presenter.DesiredSize.Height));
            presenter.UpdateLayout();
            return presenter;
        }

        public override void ComputePageCount() => _inner.ComputePageCount();

        public override bool IsPageCountValid => _inner.IsPageCountValid;

        public override int PageCount => _inner.PageCount;

        public override Size PageSize
        {
            get => _inner.PageSize;
            set => _inner.PageSize = value;
        }

        public override IDocumentPaginatorSource Source => _inner.Source;
    }
}
