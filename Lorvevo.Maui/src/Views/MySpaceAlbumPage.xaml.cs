/*
 * Shows an album as rows of three thumbnails and forwards user actions to MySpaceAlbumViewModel.
 * ResetRows binds AlbumList to AlbumPhotos again whenever the view model reports new data or a
 * multi-select change, so every row is rebuilt. When the last row appears,
 * LastItemAppearingCommand runs. Each PhotosRowView rebuilds its cells when it receives an
 * AlbumPhotosRow. Those cells toggle selection in multi-select mode and pass taps to
 * ItemTappedCommand, and the cell without a file starts AddMediaCommand.
 */
using Lorvevo.Core.Resources;
using Lorvevo.GestureRecognizers;
using Lorvevo.Models;
using Lorvevo.Models.Rest;
using Lorvevo.ViewModels;
using Lorvevo.Views.Base;
using Lorvevo.Views.CustomViews;

namespace Lorvevo.Views;

public partial class MySpaceAlbumPage : BaseContentPage
{
    private readonly MySpaceAlbumViewModel _viewModel;

    public MySpaceAlbumPage()
    {
        InitializeComponent();
        _viewModel = (MySpaceAlbumViewModel)BindingContext;

        // On Android, AlbumListViewRenderer draws the grid; elsewhere each row is a cell of three thumbnails
        AlbumList.ItemTemplate = new DataTemplate(() => new ViewCell { View = new PhotosRowView(_viewModel, ResetRows) });
        AlbumList.ItemAppearing += AlbumList_ItemAppearing;
        _viewModel.DataChanged += (s, e) => ResetRows();
        _viewModel.MultiSelectModeChanged += (s, e) => ResetRows();
    }

    private void ResetRows()
    {
        // Setting null first forces a rebind even when AlbumPhotos is the same collection
        // instance.
        AlbumList.ItemsSource = null;
        AlbumList.ItemsSource = _viewModel.AlbumPhotos;
    }

    private void AlbumList_ItemAppearing(object sender, ItemVisibilityEventArgs e)
    {
        // Compared by reference with the last row, so with 10 rows only the tenth appearing runs
        // the command; a null list does nothing.
        if (_viewModel.AlbumPhotos != null && e.Item == _viewModel.AlbumPhotos.LastOrDefault())
        {
            _viewModel.LastItemAppearingCommand.Execute(null);
        }
    }

    // A row of three photos; the first cell of the album is "add photos" (a row without First)
    private sealed class PhotosRowView : Grid
    {
        private readonly MySpaceAlbumViewModel _viewModel;
        private readonly Action _resetRows;

        public PhotosRowView(MySpaceAlbumViewModel viewModel, Action resetRows)
        {
            _viewModel = viewModel;
            _resetRows = resetRows;
            // Three equal columns with 2 units between them.
            ColumnDefinitions = new ColumnDefinitionCollection(new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Star));
            ColumnSpacing = 2;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Cleared first because the same row view can be given another row.
            Children.Clear();
            if (BindingContext is not AlbumPhotosRow row)
            {
                return;
            }
            // A row without First gets the add-photos cell in column 0, and AddCell then skips the
            // null First.
            if (row.First == null)
            {
                this.Add(CreateCell(null), 0, 0);
            }
            AddCell(row.First, 0);
            AddCell(row.Second, 1);
            AddCell(row.Third, 2);
        }

        /// <summary>
        /// A null file leaves its column empty, e.g. a last row with two photos has no third cell.
        /// </summary>
        private void AddCell(AlbumFile file, int column)
        {
            if (file != null)
            {
                this.Add(CreateCell(file), column, 0);
            }
        }

        private TappableGrid CreateCell(AlbumFile file)
        {
            // The height is read from ThumbHeight once, when the cell is built.
            var cell = new TappableGrid { HeightRequest = _viewModel.ThumbHeight };
            var check = new Image { Source = "check_on_primary.png", HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Start };
            var circle = new Image { Source = "circle_white.png", HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Start };
            // In multi-select mode a selected file shows the check and an unselected one the
            // circle; the add-photos cell, whose file is null, shows neither.
            void UpdateChecks()
            {
                check.IsVisible = _viewModel.MultiSelectOn && file?.Selected == true;
                circle.IsVisible = _viewModel.MultiSelectOn && file != null && !file.Selected;
            }
            // Without a small link no image is added, but the label is still shown.
            if (file?.Links?.Small != null)
            {
                cell.Add(new Image { Source = ImageSource.FromUri(new Uri(file.Links.Small)), Aspect = Aspect.AspectFill });
            }
            cell.Add(new Label { Text = file?.Name ?? CommonStrings.create_album_add_photos_small, FontSize = 10, VerticalOptions = LayoutOptions.End, HorizontalTextAlignment = TextAlignment.Center });
            cell.Add(check);
            cell.Add(circle);
            UpdateChecks();

            // A tap on the add-photos cell only runs AddMediaCommand. On a photo in multi-select
            // mode the selection flips first, so the command sees the new state, and then this
            // cell's marks are refreshed.
            cell.Tapped += (s, e) =>
            {
                if (file == null)
                {
                    _viewModel.AddMediaCommand.Execute(null);
                    return;
                }
                if (_viewModel.MultiSelectOn)
                {
                    file.Selected = !file.Selected;
                }
                _viewModel.ItemTappedCommand.Execute(new TapLongTapCommandArgs(file, false));
                UpdateChecks();
            };
            // Sends a long tap, toggles the photo and sends a normal tap. Every row is then
            // rebuilt, since the other cells' marks depend on MultiSelectOn and refresh only on
            // their own taps.
            cell.LongPressed += (s, e) =>
            {
                if (file == null || _viewModel.MultiSelectOn)
                {
                    return;
                }
                _viewModel.ItemTappedCommand.Execute(new TapLongTapCommandArgs(file, true));
                file.Selected = !file.Selected;
                _viewModel.ItemTappedCommand.Execute(new TapLongTapCommandArgs(file, false));
                _resetRows();
            };
            return cell;
        }
    }
}
