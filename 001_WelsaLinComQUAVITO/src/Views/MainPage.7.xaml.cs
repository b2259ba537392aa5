using System;
using System.Collections.Generic;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using WelsaLin.Com.QUAVITO.ViewModels;

namespace WelsaLin.Com.QUAVITO.Views
{
    public partial class MainPage : TabbedPage
    {

        #region Data Template Selector

        #region One Type DT

        /// <summary>
        /// Builds the one row template used for every list item; the factory runs once per cell
        /// created, so each row gets its own menu items, grid and bindings.
        /// </summary>
        private DataTemplate CreateListItemDataTemplate()
        {
            #region List View
            
            // Create DT for List View
            DataTemplate listItemDataTemplate = new DataTemplate(() =>
            {
                // All four menu items share PropList_Clicked, so the handler can tell them apart
                // only by the sender, for example its Text; renaming Copy, Edit, Like or Reply
                // changes what the handler sees.
                var menuItemContextGetValue = new MenuItem();
                menuItemContextGetValue.Clicked += PropList_Clicked;
                // Binding "." passes the row's whole binding context as CommandParameter, so the
                // handler gets the item itself rather than one property.
                menuItemContextGetValue.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
                menuItemContextGetValue.Text = "Copy";

                var menuItemContextEditValue = new MenuItem();
                menuItemContextEditValue.Clicked += PropList_Clicked;
                menuItemContextEditValue.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
                menuItemContextEditValue.Text = "Edit";

                var menuItemContextLikeValue = new MenuItem();
                menuItemContextLikeValue.Clicked += PropList_Clicked;
                menuItemContextLikeValue.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
                menuItemContextLikeValue.Text = "Like";

                var menuItemContextResponseValue = new MenuItem();
                menuItemContextResponseValue.Clicked += PropList_Clicked;
                menuItemContextResponseValue.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
                menuItemContextResponseValue.Text = "Reply";

                // Three auto-height rows hold the header, the proposal and the solution; the
                // columns split the width into a star-sized title, 28 units for the count and 16
                // for the icon.
                var grid = new Grid
                {
                    Margin = new Thickness(1, 12, 1, 0),
                    BackgroundColor = Color.Brown,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) }
                },
                    ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength (28, GridUnitType.Absolute) },
                    new ColumnDefinition { Width = new GridLength (16, GridUnitType.Absolute) }
                }
                };

                var labelHeader = new Label
                {
                    Style = this.Resources["SmallTextFontStyle"] as Style,
                    LineBreakMode = LineBreakMode.NoWrap,
                    Text = String.Empty, //This is title
                    TextColor = Color.White,
                    VerticalOptions = LayoutOptions.Center
                };
                // The binding replaces the empty Text set above as soon as the row's context is
                // assigned.
                labelHeader.SetBinding(Label.TextProperty, "BindingH1Text");
                labelHeader.Margin = new Thickness(3d, 2d);
                grid.Children.Add(labelHeader, 0, 0);


                // Create & Add Count Label to grid
                var labelH1_CL = new Label
                {
                    Style = this.Resources["TinyTextFontStyle"] as Style,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    LineBreakMode = LineBreakMode.NoWrap,
                    Text = String.Empty, //This is like and response count string
                    TextColor = Color.White,
                    VerticalTextAlignment = TextAlignment.End
                };
                labelH1_CL.SetBinding(Label.TextProperty, "BindingLikeCountLabel");
                labelH1_CL.Margin = new Thickness(0, 3d);
                // Column 1 is only 28 units wide and the text does not wrap, so a long count
                // string is cut off rather than widening the row.
                grid.Children.Add(labelH1_CL, 1, 0);


                // Create & Add Complementary image to grid
                var imageVZ = new Image
                {
                    Margin = new Thickness(0, 6, 2, 0),
                    MinimumHeightRequest = 16
                };
                // The image has no fixed width of its own, so the 16-unit column and
                // MinimumHeightRequest set its size.
                imageVZ.SetBinding(Image.SourceProperty, "BindingLikeImageSource");
                grid.Children.Add(imageVZ, 2, 0);


                // Create & Add Complementary StackLayout to grid
                var stackLayoutComplementContent_Question = new StackLayout
                {
                    Margin = new Thickness(0, -3),
                    BackgroundColor = Color.PowderBlue
                };
                // Add content label of this row
                var labelChangableComplementContentIndicator_Question = new Label
                {
                    Margin = new Thickness(3, 0),
                    Style = this.Resources["SmallTextFontStyle"] as Style,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.Start,

                    FormattedText = new FormattedString
                    {
                        Spans =
                        {
                            new Span{ Text = "Title:  ", TextColor = Color.DarkRed },
                            new Span{ }
                        }
                    }
                };

                // Spans[1] is the empty second span declared above; its position must stay second,
                // after the red caption span, or the binding lands on the caption.
                Span spanLabelChangableComplementContentIndicator_Question = labelChangableComplementContentIndicator_Question.FormattedText.Spans[1];
                spanLabelChangableComplementContentIndicator_Question.SetBinding(Span.TextProperty, "ProposalEntry");
                stackLayoutComplementContent_Question.Children.Add(labelChangableComplementContentIndicator_Question);

                // Spans columns 0 to 3 and row 1 only, so the block stretches under the title,
                // count and icon together.
                grid.Children.Add(stackLayoutComplementContent_Question, 0, 3, 1, 2);


                // Create & Add Complementary StackLayout to grid
                var stackLayoutComplementContent_Response = new StackLayout
                {
                    Margin = new Thickness(0, -3),
                    BackgroundColor = Color.Cornsilk
                };
                // Add content label of this row
                var labelChangableComplementContentIndicator_Response = new Label
                {
                    Margin = new Thickness(3),
                    Style = this.Resources["SmallTextFontStyle"] as Style,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.Start,

                    FormattedText = new FormattedString
                    {
                        Spans =
                        {
                            new Span{ Text = "Question:  ", TextColor = Color.DarkRed },
                            new Span{ }
                        }
                    }
                };

                // Shows ProposedSolution after the "Question:" caption. The caption text and the
                // bound property are set independently, so changing one does not update the other.
                Span spanLabelChangableComplementContentIndicator_Response = labelChangableComplementContentIndicator_Response.FormattedText.Spans[1];
                spanLabelChangableComplementContentIndicator_Response.SetBinding(Span.TextProperty, "ProposedSolution");
                stackLayoutComplementContent_Response.Children.Add(labelChangableComplementContentIndicator_Response);

                // Takes the whole third row across all three columns, like the proposal block
                // above it.
                grid.Children.Add(stackLayoutComplementContent_Response, 0, 3, 2, 3);


                // The context actions appear in the order listed here: Copy, Edit, Like, Reply.
                return new ViewCell
                {
                    ContextActions = { menuItemContextGetValue, menuItemContextEditValue, menuItemContextLikeValue, menuItemContextResponseValue },
                    View = grid
                };
            });

            #endregion

            return listItemDataTemplate;
        }

        #endregion

        #endregion

    }
}
