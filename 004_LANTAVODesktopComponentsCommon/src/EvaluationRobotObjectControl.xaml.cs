/*
 * Shows one evaluation grade as a helpful or not-helpful choice plus a free-text comment, bound
 * through an EvaluationRobotContext set as the DataContext. The grading window creates it with a
 * grade and a read-only flag. On Loaded it fills the title and comment from the grade and disables
 * the inputs when read-only. Reading the EvaluationGrade property writes the current choice and
 * comment back into the stored grade before returning it, which is how the window collects it for
 * submission.
 */
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.RestfulService.Evaluation;
using LANTAVO.Desktop.RestfulService.Evaluation.Model;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;

namespace LANTAVO.Desktop.Components.Common
{
    /// <summary>
    /// EvaluationRobotObjectControl.xaml 的交互逻辑
    /// </summary>
    public partial class EvaluationRobotObjectControl : UserControl
    {
        private string _userId;

        private EvaluationGrade _evaluationGrade;

        /// <summary>
        /// 标识当前评价对象是否只读

        /// </summary>
        public bool IsReadOnly{private set;get;}

        /// <summary>
        /// 评价结构体


        /// </summary>
        public EvaluationGrade EvaluationGrade
        {
            get{
                // Each read changes the stored grade. The value becomes 1 if helpful and 0 if not,
                // the items become an empty list, and the comments are replaced by one comment
                // with the trimmed text box content.
                _evaluationGrade.Evaluation_grade_value = _evaluationRobotContext.HasHelpful?1:0;
                _evaluationGrade.EvaluationGradeItems = new List<EvaluationGradeItem>();
                _evaluationGrade.EvaluateComments = new List<EvaluationComment2> { 
                    new EvaluationComment2{
                        CategoryId = _evaluationGrade.Evaluation_category_id,
                        ObjectId = _evaluationGrade.Evaluation_object_id,
                        CommentUserId = _evaluationGrade.Evaluation_grade_user_id,
                        CommentContent = txtEvaluation.Text.Trim(),
                        ParentId=""
                    }
                };
                

                return _evaluationGrade;
            }
            set
            {
                _evaluationGrade = value;
            }
        }
        /// <summary>
        /// 评价项星数
        /// </summary>
        int _startCount = 10;

        /// <summary>
        /// Public field that serves as the DataContext for the two check boxes.
        /// </summary>
        public EvaluationRobotContext _evaluationRobotContext=new EvaluationRobotContext();

        public EvaluationRobotObjectControl()
        {
            InitializeComponent();
           
            _userId = UserSession.Current.UserId;
            // New controls default to helpful, so an editable control submits a value of 1 unless
            // the user changes the choice.
            _evaluationRobotContext.HasHelpful = true;
            this.DataContext = _evaluationRobotContext;
        }

        public EvaluationRobotObjectControl(EvaluationGrade evaluationGrade, bool isReadOnly)
            :this()
        {
            // Only stored here; the UI is filled from it later, on Loaded.
            _evaluationGrade = evaluationGrade;
            this.IsReadOnly = isReadOnly;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            LoadEvaluationGrade();
            txtEvaluation.IsReadOnly = this.IsReadOnly;
            chkHasHelpful.IsEnabled = !this.IsReadOnly;
            chkNohelp.IsEnabled = !this.IsReadOnly;

        }

             /// <summary>
        /// 加载评价结构体

        /// </summary>
        private void LoadEvaluationGrade()
        {
            if (_evaluationGrade != null)
            {
                // The category id selects a key from GradeUtil.EvaluationCategoryTitle, and the
                // resource found for that key becomes the title. The title is collapsed when that
                // text is blank.
                this.txtTitle.Text = this.TryFindResource(GradeUtil.EvaluationCategoryTitle[_evaluationGrade.Evaluation_category_id]) as string;
                if (string.IsNullOrWhiteSpace(this.txtTitle.Text.Trim()))
                {
                    this.txtTitle.Visibility = Visibility.Collapsed;
                }
                else
                    this.txtTitle.Visibility = Visibility.Visible;

                if (_evaluationGrade.EvaluateComments != null && _evaluationGrade.EvaluateComments.Count > 0)
                {
                    // Only the first stored comment is shown in the box.
                    txtEvaluation.Text = _evaluationGrade.EvaluateComments[0].CommentContent;
                }

                // Only read-only controls take the choice from the stored value: above 0 means
                // helpful, and 0 or below means not. Editable controls keep the default of
                // helpful. Both setters are called so that both property names raise
                // notifications.
                if (this.IsReadOnly)
                {
                    if (_evaluationGrade.Evaluation_grade_value > 0)
                    {
                        _evaluationRobotContext.HasHelpful = true;
                        _evaluationRobotContext.Nohelp = false;
                    }
                    else
                    {
                        _evaluationRobotContext.HasHelpful = false;
                        _evaluationRobotContext.Nohelp = true;
                    }
                }
            }
        }

         private void txtEvaluation_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The watermark shows only while the box is empty.
            if (this.txtEvaluation.Text != "")
            {
                lblWaterMark.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                lblWaterMark.Visibility = System.Windows.Visibility.Visible;
            }
        }
    }
}
