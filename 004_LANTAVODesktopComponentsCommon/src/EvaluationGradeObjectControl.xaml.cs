/*
 * Shows one evaluation grade as a title, one row per grade item and an overall score, and edits
 * that grade. Each row holds a star rating, the numeric grade and a text description, and a
 * free-text comment sits below the rows. On Loaded the rows are built in code from the
 * EvaluationGrade given to the constructor. When the control is editable, hovering over the stars
 * previews a grade in the row and in the overall score, and confirming a grade writes it and the
 * current user id into the matching item. Reading the EvaluationGrade property copies the overall
 * score, the items and the comment text back into that same grade object.
 */
namespace LANTAVO.Desktop.Components.Common
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Media;
    
    using LANTAVO.Desktop.Core.Session;
    using LANTAVO.Desktop.RestfulService.Evaluation.Model;
    using LANTAVO.Desktop.RestfulService.Evaluation;

    /// <summary>
    /// EvaluationGradeObjectControl.xaml 的交互逻辑
    /// </summary>
    public partial class EvaluationGradeObjectControl : UserControl
    {
        /// <summary>
        /// Taken from the session when the control is built, and stamped on an item whenever its
        /// grade is confirmed.
        /// </summary>
        string _userId;

        /// <summary>
        /// Passed to each StarRank as StartNum, and set back to 10 on every load.
        /// </summary>
        private int _startCount = 10;

        /// <summary>
        /// Stays null after the parameterless constructor, and then LoadEvaluationGrade leaves the
        /// control empty.
        /// </summary>
        private EvaluationGrade _evaluationGrade;

        /// <summary>
        /// Set only by the constructor; it decides whether star events are hooked up and whether
        /// the stars and comment box can be edited.
        /// </summary>
        public bool IsReadOnly { get; private set; }
        
        /// <summary>
        /// After loading, this is the same list object as _evaluationGrade.EvaluationGradeItems,
        /// not a copy, so confirmed grades change the grade's own items.
        /// </summary>
        public List<EvaluationGradeItem> EvaluationItems = new List<EvaluationGradeItem>();

        public EvaluationGrade EvaluationGrade
        {
            get
            {
                // txtGradeSum must hold text that double.Parse accepts; LoadEvaluationGrade or
                // SetGradeStyle writes it.
                _evaluationGrade.Evaluation_grade_value = double.Parse(this.txtGradeSum.Text);
                _evaluationGrade.EvaluationGradeItems = EvaluationItems;
                // Replaces any existing comments with a single new one, built from the grade's
                // category, object and user ids and the trimmed comment text.
                _evaluationGrade.EvaluateComments = new List<EvaluationComment2>(){ new EvaluationComment2(){ 
                CategoryId = _evaluationGrade.Evaluation_category_id, 
                ObjectId = _evaluationGrade.Evaluation_object_id,
                CommentUserId = _evaluationGrade.Evaluation_grade_user_id,
                CommentContent = this.txtEvaluation.Text.Trim(),
                ParentId=""
            } };
                return _evaluationGrade;
            }
            set { _evaluationGrade = value; }
        }

        public EvaluationGradeObjectControl() 
        {
            InitializeComponent();
            _userId = UserSession.Current.UserId;
        }

        /// <summary>
        /// Chaining to this() first runs InitializeComponent and reads the user id, and only then
        /// stores the grade.
        /// </summary>
        public EvaluationGradeObjectControl(EvaluationGrade evaluationGrade, bool isReadOnly)
            : this()
        {
            _evaluationGrade = evaluationGrade;
            IsReadOnly = isReadOnly;
        }


        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            LoadEvaluationGrade();
            // Applied after loading, so a read-only control still shows the stored comment text.
            txtEvaluation.IsReadOnly = IsReadOnly;
        }

        private void LoadEvaluationGrade()
        {
            if (_evaluationGrade != null)
            {
                _startCount = 10;
                // This shares the list instead of copying it, so later star confirmations edit the
                // grade's items in place.
                EvaluationItems = _evaluationGrade.EvaluationGradeItems;
                // The category id picks a resource key from GradeUtil.EvaluationCategoryTitle, and
                // the text found under that key becomes the title.
                this.txtTitle.Text = this.TryFindResource(GradeUtil.EvaluationCategoryTitle[_evaluationGrade.Evaluation_category_id]) as string;
                // A blank title is collapsed so that it takes up no space.
                if (String.IsNullOrWhiteSpace(this.txtTitle.Text.Trim()))
                {
                    this.txtTitle.Visibility = Visibility.Collapsed;
                }
                else
                {
                    this.txtTitle.Visibility = Visibility.Visible;
                }

                // Clearing first keeps a reload from adding a second set of rows.
                this.panelEvaluation.Children.Clear();
                foreach (EvaluationGradeItem item in EvaluationItems)
                {
                    this.panelEvaluation.Children.Add(CreateEvaluationGrid(item));
                }

                // Only the first comment is shown; the getter later rebuilds the list around this
                // text.
                if (_evaluationGrade.EvaluateComments != null && _evaluationGrade.EvaluateComments.Count > 0)
                {
                    this.txtEvaluation.Text = _evaluationGrade.EvaluateComments[0].CommentContent;
                }

                // A negative value leaves the overall text and its description as they are.
                // Otherwise the value is rounded to one decimal, so 3.46 shows as "3.5".
                if (_evaluationGrade.Evaluation_grade_value >= 0)
                {
                    this.txtGradeSum.Text = Math.Round(_evaluationGrade.Evaluation_grade_value, 1).ToString();
                    ShowGradeDesc(this.txtGradeDescSum, _evaluationGrade.Evaluation_grade_value);
                }
            }
        }

        /// <summary>
        /// Each row uses four fixed columns of 150, 270, 60 and 70 for the name, stars, numeric
        /// grade and description.
        /// </summary>
        private Grid CreateEvaluationGrid(EvaluationGradeItem item)
        {
            Grid grid = new Grid();
            grid.Margin = new Thickness(0, 10, 0, 10);
            
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(150) });
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(270) });
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(60) });
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(70) });
            
            grid.Children.Add(CreateEvaluationNameTextBlock(item.Evaluation_item_name));

            TextBlock gradeText = CreateEvaluationGradeTextBlock(0);
            TextBlock gradeDescText = CreateEvaluationGradeDescTextBlock("");

            // The Tag carries the item and its two text blocks, so the star handlers can update
            // their own row straight from the sender.
            LANTAVO.Desktop.Components.Core.Control.StarRank starRank = CreatEvaluationStarRank();

            EvaluationItemStarRank itemStarRank = new EvaluationItemStarRank();
            itemStarRank.EvaluationGradeItem = item;
            itemStarRank.EvaluationGradeText = gradeText;
            itemStarRank.EvaluationGradeDescText = gradeDescText;
            starRank.Tag = itemStarRank;
            starRank.Grade = item.Evaluation_grade_value;

            // Besides filling in the row's texts, this also recomputes the overall score each time
            // a row is built.
            SetGradeStyle(item.Evaluation_grade_value, itemStarRank);

            grid.Children.Add(starRank);
            grid.Children.Add(gradeText);
            grid.Children.Add(gradeDescText);

            return grid;
        }

        private TextBlock CreateEvaluationNameTextBlock(string evaluationName)
        {
            TextBlock nameTextBlock = new TextBlock()
            {
                Margin = new Thickness(0, 0, 20, 0),
                VerticalAlignment = System.Windows.VerticalAlignment.Center,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
                Foreground = Brushes.Black,
                FontSize = 15,
                FontFamily = new FontFamily("Microsoft YaHei,SimSun"),
                Text = evaluationName
            };
            Grid.SetColumn(nameTextBlock, 0);

            return nameTextBlock;
        }

        /// <summary>
        /// Handlers are attached only when the control is editable; read-only stars are also
        /// disabled, so they never react.
        /// </summary>
        private LANTAVO.Desktop.Components.Core.Control.StarRank CreatEvaluationStarRank()
        {
            LANTAVO.Desktop.Components.Core.Control.StarRank starRank = new LANTAVO.Desktop.Components.Core.Control.StarRank()
            {
                StartNum = _startCount,
                StarSize = LANTAVO.Desktop.Components.Core.Control.StarSize.Medium,
                Theme = LANTAVO.Desktop.Components.Core.Control.StarTheme.Classic,
                IsEnabled = !IsReadOnly,
                HorizontalAlignment = HorizontalAlignment.Center,
                Grade = 0
            };

            Grid.SetColumn(starRank, 1);

            if (!IsReadOnly)
            {
                starRank.GradeComfirmed += new EventHandler<EventArgs>(startRank_GradeComfirmed);
                starRank.GradeMouseEnter += new EventHandler<LANTAVO.Desktop.Components.Core.Control.GradeMouseEnterEventArgs>(startRank_GradeMouseEnter);
                starRank.GradeMouseLeave += new EventHandler<LANTAVO.Desktop.Components.Core.Control.GradeMouseLeaveEventArgs>(startRank_GradeMouseLeave);
            }

            return starRank;
        }

        /// <summary>
        /// Created with 0; SetGradeStyle then replaces the text with the item's real grade.
        /// </summary>
        private TextBlock CreateEvaluationGradeTextBlock(double grade)
        {
            TextBlock gradeTextBlock = new TextBlock()
            {
                VerticalAlignment = System.Windows.VerticalAlignment.Center,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                Foreground = Brushes.Black,
                FontSize = 15,
                FontFamily = new FontFamily("Microsoft YaHei,SimSun"),
                Text = grade.ToString() + this.TryFindResource("Grade")
            };
            Grid.SetColumn(gradeTextBlock, 2);

            return gradeTextBlock;
        }

        private TextBlock CreateEvaluationGradeDescTextBlock(string gradeDesc)
        {
            TextBlock gradeDescTextBlock = new TextBlock()
            {
                VerticalAlignment = System.Windows.VerticalAlignment.Center,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                Foreground = Brushes.Black,
                FontSize = 15,
                FontFamily = new FontFamily("Microsoft YaHei,SimSun"),
                Text = gradeDesc
            };
            Grid.SetColumn(gradeDescTextBlock, 3);

            return gradeDescTextBlock;
        }

        /// <summary>
        /// A hover preview shows the hovered grade in the row and in the overall score without
        /// storing it in the item.
        /// </summary>
        private void startRank_GradeMouseEnter(object sender, LANTAVO.Desktop.Components.Core.Control.GradeMouseEnterEventArgs e)
        {
            EvaluationItemStarRank itemStarRank = (sender as LANTAVO.Desktop.Components.Core.Control.StarRank).Tag as EvaluationItemStarRank;
            SetGradeStyle(e.NewGrade, itemStarRank);
        }

        /// <summary>
        /// Leaving the stars puts the display back to the star control's current grade.
        /// </summary>
        private void startRank_GradeMouseLeave(object sender, LANTAVO.Desktop.Components.Core.Control.GradeMouseLeaveEventArgs e)
        {
            EvaluationItemStarRank itemStarRank = (sender as LANTAVO.Desktop.Components.Core.Control.StarRank).Tag as EvaluationItemStarRank;
            SetGradeStyle(e.CurrentGrade, itemStarRank);
        }

        /// <summary>
        /// Stores the confirmed grade and the current user id on the item in EvaluationItems whose
        /// Evaluation_item_id matches this row's item.
        /// </summary>
        void startRank_GradeComfirmed(object sender, EventArgs e)
        {
            LANTAVO.Desktop.Components.Core.Control.StarRank starRank = sender as LANTAVO.Desktop.Components.Core.Control.StarRank;
            EvaluationItemStarRank item = starRank.Tag as EvaluationItemStarRank;

            // With an empty list nothing is stored; only the display is updated.
            if (EvaluationItems.Count > 0)
            {
                EvaluationItems.Find(o => o.Evaluation_item_id == item.EvaluationGradeItem.Evaluation_item_id).Evaluation_grade_value = starRank.Grade;
                EvaluationItems.Find(o => o.Evaluation_item_id == item.EvaluationGradeItem.Evaluation_item_id).Evaluation_grade_user_id = _userId;
            }

            SetGradeStyle(starRank.Grade, item);
        }

        /// <summary>
        /// Updates the row's texts, then recomputes the overall score as the mean of all item
        /// grades, using the given grade in place of this row's stored value so that hover previews
        /// are included. For items graded 4, 2 and 3, hovering the second row at 5 gives (4+5+3)/3
        /// = 4.0.
        /// </summary>
        private void SetGradeStyle(double grade, EvaluationItemStarRank itemStarRank)
        {
            if (itemStarRank != null && itemStarRank.EvaluationGradeText != null)
            {
                // If the "Grade" resource is missing, only the number is shown.
                itemStarRank.EvaluationGradeText.Text = grade.ToString() + this.TryFindResource("Grade");
            }

            if (itemStarRank != null && itemStarRank.EvaluationGradeDescText != null)
            {
                ShowGradeDesc(itemStarRank.EvaluationGradeDescText, grade);
            }

            double resultGrade = 0;
            double _gradeRank = 0;
            if (EvaluationItems.Count > 0)
            {
                resultGrade = 0;
                foreach (EvaluationGradeItem item in EvaluationItems)
                {
                    if (itemStarRank != null && itemStarRank.EvaluationGradeItem != null && item.Evaluation_item_id == itemStarRank.EvaluationGradeItem.Evaluation_item_id)
                    {
                        resultGrade += grade;
                    }
                    else
                    {
                        resultGrade += item.Evaluation_grade_value;
                    }
                }
                // The Count > 0 check above keeps this from dividing by zero.
                _gradeRank = resultGrade / EvaluationItems.Count;
            }
            else
            {
                // With no items, the overall score simply follows the given grade.
                _gradeRank = grade;
            }

            // Rounded to one decimal for display, so 10/3 shows as "3.3".
            this.txtGradeSum.Text = Math.Round(_gradeRank, 1).ToString();
            ShowGradeDesc(this.txtGradeDescSum, _gradeRank);
        }


        /// <summary>
        /// Sets the description text and colour for a grade. The zh-CN language uses
        /// GradeDescrption, and any other language uses GradeDescrption_CHT.
        /// </summary>
        private void ShowGradeDesc(TextBlock txtGradeDesc, double grade)
        {
            // Values strictly between 0 and 1 use key 1, so a small non-zero grade never gets the
            // description for 0.
            if (grade > 0 && grade < 1)
            {
                txtGradeDesc.Text = UserSession.Current.Language == "zh-CN" ? GradeUtil.GradeDescrption[1] : GradeUtil.GradeDescrption_CHT[1];
                txtGradeDesc.Foreground = GradeUtil.GradeDescrptionColor[1];
            }
            else
            {
                // Math.Round rounds to even by default, so 2.5 gives key 2, 3.5 gives key 4 and
                // 3.6 gives key 4.
                double gradeValue = Math.Round(grade);
                txtGradeDesc.Text = UserSession.Current.Language == "zh-CN" ? GradeUtil.GradeDescrption[gradeValue] : GradeUtil.GradeDescrption_CHT[gradeValue];
                txtGradeDesc.Foreground = GradeUtil.GradeDescrptionColor[gradeValue];
            }
        }

        /// <summary>
        /// The watermark label is visible only while the comment box is empty.
        /// </summary>
        private void txtEvaluation_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (this.txtEvaluation.Text != "")
            {
                lblWaterMark.Visibility = Visibility.Collapsed;
            }
            else
            {
                lblWaterMark.Visibility = Visibility.Visible;
            }
        }
    }
}
