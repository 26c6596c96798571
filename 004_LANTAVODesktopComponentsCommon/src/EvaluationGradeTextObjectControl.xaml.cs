/*
 * Wraps one EvaluationGrade given to the constructor, whose session user id is read at
 * construction. On Loaded it builds a row of ten stars for each item of that grade and shows the
 * first stored comment. Confirming stars writes straight into the item objects, which the grade's
 * list and EvaluationItems share. Reading EvaluationGrade recomputes the average and rebuilds the
 * comment list on every read. That getter needs a grade and a completed Loaded, because before
 * Loaded EvaluationItems is still its own empty list.
 */
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.RestfulService.Evaluation;
using LANTAVO.Desktop.RestfulService.Evaluation.Model;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace LANTAVO.Desktop.Components.Common
{
    /// <summary>
    /// Rating of a service person (category 8): one row per item, its name and its stars, and a
    /// comment box. EvaluationGradeWindow checks the items (item 5 may stay unrated) and reads
    /// EvaluationGrade back on submit.
    /// </summary>
    public partial class EvaluationGradeTextObjectControl : UserControl
    {
        /// <summary>
        /// Captured once and stamped on every item whose stars are confirmed.
        /// </summary>
        private readonly string _userId;

        /// <summary>
        /// The same object passed in and returned by the getter. Setting it does not rebuild the
        /// rows.
        /// </summary>
        private EvaluationGrade _evaluationGrade;

        public bool IsReadOnly { get; private set; }

        /// <summary>
        /// After Loaded this is the grade's own list object, not a copy.
        /// </summary>
        public List<EvaluationGradeItem> EvaluationItems = new List<EvaluationGradeItem>();

        /// <summary>
        /// Reading it writes the items, their average and the comment box into the wrapped grade.
        /// </summary>
        public EvaluationGrade EvaluationGrade
        {
            get
            {
                // Unrated items count as 0 in the average. Grades 8, 9 and 10 give 27/3 = 9.0; 10
                // and an unrated 0 give 5.0.
                double sum = 0;
                foreach (EvaluationGradeItem item in EvaluationItems)
                {
                    sum += item.Evaluation_grade_value;
                }
                // Math.Round rounds a midpoint to the even digit, so 8.25 becomes 8.2. An empty
                // list gives 0 instead of dividing by zero.
                _evaluationGrade.Evaluation_grade_value = EvaluationItems.Count > 0 ? Math.Round(sum / EvaluationItems.Count, 1) : 0;
                _evaluationGrade.EvaluationGradeItems = EvaluationItems;
                // Each read replaces all earlier comments with a single one that holds the trimmed
                // box text and an empty ParentId.
                _evaluationGrade.EvaluateComments = new List<EvaluationComment2>() { new EvaluationComment2() {
                    CategoryId = _evaluationGrade.Evaluation_category_id,
                    ObjectId = _evaluationGrade.Evaluation_object_id,
                    CommentUserId = _evaluationGrade.Evaluation_grade_user_id,
                    CommentContent = this.txtEvaluation.Text.Trim(),
                    ParentId = ""
                } };
                return _evaluationGrade;
            }
            set { _evaluationGrade = value; }
        }

        public EvaluationGradeTextObjectControl(EvaluationGrade evaluationGrade, bool isReadOnly)
        {
            InitializeComponent();
            _userId = UserSession.Current.UserId;
            _evaluationGrade = evaluationGrade;
            IsReadOnly = isReadOnly;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (_evaluationGrade != null)
            {
                // The list is not copied, so later star edits land in the wrapped grade.
                EvaluationItems = _evaluationGrade.EvaluationGradeItems;
                // When the looked-up resource is not found, the title is null and the next line
                // collapses it.
                this.txtTitle.Text = this.TryFindResource(GradeUtil.EvaluationCategoryTitle[_evaluationGrade.Evaluation_category_id]) as string;
                this.txtTitle.Visibility = string.IsNullOrWhiteSpace(this.txtTitle.Text) ? Visibility.Collapsed : Visibility.Visible;

                // Loaded can fire more than once, and clearing first keeps the rows from being
                // added twice.
                this.panelEvaluation.Children.Clear();
                foreach (EvaluationGradeItem item in EvaluationItems)
                {
                    this.panelEvaluation.Children.Add(CreateItemRow(item));
                }

                if (_evaluationGrade.EvaluateComments != null && _evaluationGrade.EvaluateComments.Count > 0)
                {
                    // Only the first stored comment is shown and edited.
                    this.txtEvaluation.Text = _evaluationGrade.EvaluateComments[0].CommentContent;
                }
            }
            // Set outside the null check, so the box is read-only even without a grade.
            txtEvaluation.IsReadOnly = IsReadOnly;
        }

        private StackPanel CreateItemRow(EvaluationGradeItem item)
        {
            StackPanel row = new StackPanel() { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 5, 0, 5) };
            row.Children.Add(new TextBlock() { Text = item.Evaluation_item_name, Width = 150, VerticalAlignment = VerticalAlignment.Center });

            // Ten stars start at the stored grade. In read-only mode they are disabled.
            StarRank starRank = new StarRank()
            {
                StartNum = 10,
                StarSize = StarSize.Medium,
                Theme = StarTheme.Classic,
                IsEnabled = !IsReadOnly,
                Grade = item.Evaluation_grade_value
            };
            // In read-only mode no handler is attached, so item values never change.
            if (!IsReadOnly)
            {
                // A confirmed star count becomes the item's grade, stamped with the rating user.
                starRank.GradeComfirmed += delegate(object sender, EventArgs e)
                {
                    item.Evaluation_grade_value = starRank.Grade;
                    item.Evaluation_grade_user_id = _userId;
                };
            }
            row.Children.Add(starRank);
            return row;
        }

        private void txtEvaluation_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only an exactly empty box shows the watermark; whitespace hides it.
            lblWaterMark.Visibility = this.txtEvaluation.Text != "" ? Visibility.Collapsed : Visibility.Visible;
        }
    }
}
