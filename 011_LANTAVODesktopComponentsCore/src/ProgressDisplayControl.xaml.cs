/*
 * Draws a horizontal step-progress bar inside a Grid: the caller sets StepCount, CurrentStepNum,
 * the description and completion-time lists and IsLastProgressingStep, then calls LoadProgress
 * once. LoadProgress adds one equal column per step and a grey line between each pair of
 * neighbouring steps. It adds highlighted segments for the steps already passed, then one
 * ProgressStepControl per column. Each call appends to the grid without clearing it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using LANTAVO.Desktop.Domain;

namespace LANTAVO.Desktop.Components.Core
{
    /// <span class="codeSummary">
    /// 进度显示自定义控件
    /// </span>
    public partial class ProgressDisplayControl : UserControl
    {
        private int _stepCount;//总步骤
        public int StepCount { get { return _stepCount; } set { _stepCount = value; } }

        private int _currentStepNum;//当前步数
        public int CurrentStepNum { get { return _currentStepNum; } set { _currentStepNum = value; } }

        private List<string> _progressStepDesc = new List<string>();//每步描述
        public List<string> ProgressStepDesc { get { return _progressStepDesc; } set { _progressStepDesc = value; } }

        private List<string> _progressStepCompletionTime = new List<string>();//每步完成时间
        public List<string> ProgressStepCompletionTime { get { return _progressStepCompletionTime; } set { _progressStepCompletionTime = value; } }

        /// <summary>
        /// Matters only when CurrentStepNum equals StepCount: false shows every step as completed,
        /// true leaves the last step shown as processing.
        /// </summary>
        private bool _isLastProgressingStep;//当前步是否为正在进行的步骤
        public bool IsLastProgressingStep { get { return _isLastProgressingStep; } set { _isLastProgressingStep = value; } }

        public ProgressDisplayControl()
        {
            InitializeComponent();
            _isLastProgressingStep = false;
        }

        #region "载入进度"
        /// <span class="codeSummary">
        /// 加载进度
        /// </span>
        public void LoadProgress()
        {
            //设置显示区域
            SetGridColumnDefinition();
            //创建底线
            DrowBackgroundLine();
            //创建进度
            DrowProgressLine();

            //创建步骤控件
            for (int i = 0; i < _stepCount; i++)
            {
                ProgressStepControl pstep = new ProgressStepControl();
                //设置当前步骤序列号，从1开始
                pstep.StepNum = i + 1;
                //设置步骤描述
                pstep.StepDesc = GetProgressStepDesc(i);
                //设置步骤完成时间
                pstep.StepCompletionTime = GetProgressStepCompletionTime(i);
                //设置当前步骤的样式
                pstep.StepStyle = (i < _currentStepNum) ? ((i < _currentStepNum - 1 || (_stepCount == _currentStepNum && !_isLastProgressingStep)) ? StepStyle.CompletedStyle : StepStyle.ProcessingStyle) : StepStyle.WaitingStyle;
                //设置水平居中
                pstep.HorizontalAlignment = HorizontalAlignment.Center;
                //添加该步骤到单元格
                this.grid.Children.Add(pstep);
                //设置单元格位置
                Grid.SetRow(pstep, 0);
                Grid.SetColumn(pstep, i);
            }

            // Adds a second set of highlighted segments after the step controls, so they come
            // later among the grid's children and draw above them.
            DrowProgressLine();
        }
        #endregion

        #region "创建底线"
        /// <span class="codeSummary">
        /// 创建底线
        /// </span>
        private void DrowBackgroundLine()
        {
            // x is half of one equal column, measured from the Width property rather than the
            // rendered size. A line from x to 3x across a two-column span runs from the centre of
            // column i to the centre of column i+1. Example: Width 800 with 4 steps gives x=100
            // and a line from 100 to 300.
            double x = Math.Round(this.Width / (_stepCount * 2), 2);
            double y = Math.Round(this.Height / 2, 2);

            // Draws StepCount-1 connectors, one between each neighbouring pair, so a single step
            // gets none.
            for (int i = 0; i < _stepCount - 1; i++)
            {
                Line line = DrawLine(x, x * 3, y, y, 8, false);

                this.grid.Children.Add(line);
                //设置当前单元格位置
                Grid.SetRow(line, 0);
                Grid.SetColumn(line, i);
                Grid.SetColumnSpan(line, 2);
            }
        }
        #endregion

        #region "创建进度线"
        /// <span class="codeSummary">
        /// 创建进度线
        /// </span>
        private void DrowProgressLine()
        {
            double x = Math.Round(this.Width / (_stepCount * 2), 2);
            double y = Math.Round(this.Height / 2, 2);

            // One segment per gap between reached steps. CurrentStepNum 2 highlights only the gap
            // between steps 1 and 2, and 0 or 1 draws nothing.
            for (int i = 0; i < _currentStepNum - 1; i++)
            {
                // Trimmed by 12 at the start and 14 at the end, so it is shorter than the grey
                // line under it.
                Line line = DrawLine(x + 12, x * 3 - 14, y, y, 8, true);

                this.grid.Children.Add(line);
                //设置当前单元格位置
                Grid.SetRow(line, 0);
                Grid.SetColumn(line, i);
                Grid.SetColumnSpan(line, 2);
            }
        }
        #endregion

        #region "创建线条"
        /// <span class="codeSummary">
        /// 创建线条
        /// </span>
        /// <span class="codeParams">
        /// x1：起始点x，x2：终点x，y1：起始点y，y2：终点y，strokeThickness：线宽度，isLightLine：是否为高亮线
        /// </span>
        private Line DrawLine(double x1, double x2, double y1, double y2, double strokeThickness, bool isLightLine)
        {
            Line line = new Line();

            line.X1 = x1;
            line.X2 = x2;
            line.Y1 = y1;
            line.Y2 = y2;
            line.StrokeThickness = strokeThickness;
            // Chooses one of two fixed colours, and each call builds a new brush from its string.
            if (isLightLine)
            {
                line.Stroke = (Brush)new BrushConverter().ConvertFromString("#FF434F69");
            }
            else
            {
                line.Stroke = (Brush)new BrushConverter().ConvertFromString("#FFC6C2BD");
            }

            return line;
        }
        #endregion



        #region "步骤描述"
        /// <span class="codeSummary">
        /// 步骤描述
        /// </span>
        /// <span class="codeParams">
        /// index：_progressStepDesc集合中元素的下标，对应的就是本次操作的序列号
        /// </span>
        private string GetProgressStepDesc(int index)
        {
            // A list shorter than StepCount gives an empty description for the missing steps. A
            // null list set through the property would throw here.
            if (_progressStepDesc.Count > index)
            {
                return _progressStepDesc[index];
            }
            else
            {
                return "";
            }
        }
        #endregion

        #region "完成时间"
        /// <span class="codeSummary">
        /// 完成时间
        /// </span>
        /// <span class="codeParams">
        /// index：_progressStepCompletionTime集合中元素的下标，对应的就是本次操作的序列号
        /// </span>
        private string GetProgressStepCompletionTime(int index)
        {
            //满足条件则返回时间
            if (_progressStepCompletionTime.Count > index)
            {
                // Same fallback as the descriptions: a step without an entry shows no time.
                return _progressStepCompletionTime[index];
            }
            else
            {//不满足条件，不返回时间
                return "";
            }
        }
        #endregion

        #region "设置表格列定义，在表格中创建若干列"
        /// <span class="codeSummary">
        /// 设置表格列定义，在表格中创建若干列
        /// </span>
        private void SetGridColumnDefinition()
        {
            //创建列数
            for (int i = 0; i < _stepCount; i++)
            {
                // A default ColumnDefinition is one star wide, so the columns share the width
                // equally, which the line geometry relies on.
                grid.ColumnDefinitions.Add(new ColumnDefinition());
            }
        }
        #endregion
    }
}
