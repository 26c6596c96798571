/*
 * User control that fetches a numeric score from the operation service and shows it as a coloured
 * ring with a status label. The constructor reads the current user's token and customer code and
 * waits on GetReMark, which stores the score in _remark and writes it to txtTitle. It then calls
 * loaddata, which picks a label and colour by score band and draws the arcs built by GetGeometry.
 * GetPointByAngel supplies the ring points, measured clockwise from the top on a circle of radius
 * 50 centred at (60,60).
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using RestSharp;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.RestfulService.Operation;
using LANTAVO.Desktop.WPF.Utility;
using log4net;

namespace LANTAVO.Desktop.Module.Operation
{
    public partial class Ringprogressbar : UserControl
    {
        /// <summary>
        /// Score shown by the ring. setremark only stores a value; it does not update the text or
        /// the ring.
        /// </summary>
        private int _remark;
        public int getremark()
        {
            return _remark;
        }

        public void setremark(int value)
        {
            _remark = value;
        }

        private string _CustomerCode;

        private IOperationService _OperationService;

        private string Progressvalue { get; set; }

        public DetectionContext _detectionContext = new DetectionContext();

        private string _userId = "";

        private string _accessToken = "";

        private string _userName = "";

        /// <summary>
        /// 构造函数
        /// </summary>
        public Ringprogressbar()
        {

            // Must run first, because GetReMark and loaddata write to txtTitle, txtStats and the
            // Path elements it creates.
            InitializeComponent();
            _userId = ApplicationContext.Current.UserId;
            _accessToken = ApplicationContext.Current.AccessToken;
            _CustomerCode = ApplicationContext.Current.CustomerCode;
            
            // Without basic user info the display name stays empty.
            if (ApplicationContext.Current.UserBasicInfo != null)
            {
                _userName = ApplicationContext.Current.UserBasicInfo.NickName;
            }
            _OperationService = new LANTAVO.Desktop.RestfulService.Operation.Implement.OperationService();
            // Order matters: loaddata reads _remark, which GetReMark sets.
            GetReMark(_accessToken, _CustomerCode); loaddata();

        }
        /// <summary>
        /// 得分
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="customerCode"></param>
        private void GetReMark(string accessToken, string customerCode)
        {
            try
            {
                // Reading Result waits for the request to finish, so the constructor does not
                // return until the service answers or throws.
                Task<IRestResponse<int>> remarkTask = _OperationService.GetRemark(accessToken, customerCode, "37");
                if (remarkTask.Result.ErrorException != null)
                {
                    _remark = 0;
   
                }
                _remark = remarkTask.Result.Data;

                txtTitle.Text = Convert.ToString(remarkTask.Result.Data);
               



            }
            catch (Exception exception)
            {
                // Any exception, including one raised while waiting on the task, is logged and the
                // score reset to 0, which loaddata shows in the red band.
                LogManager.GetLogger("Shell").Error(exception.Message + exception.StackTrace);
                _remark = 0;

            }
        }

        /// <summary>
        /// Converts an angle in degrees, counted clockwise from 12 o'clock, to a point on the
        /// circle. Screen y grows downward, hence the subtraction. With centre (60,60), radius 50
        /// and angle 90 it gives (110,60); angle 0 gives (60,10), the ring's start point.
        /// </summary>
        private Point GetPointByAngel(Point CenterPoint, double r, double angel)
        {
            Point p = new Point()
            {
                X = Math.Sin(angel * Math.PI / 180) * r + CenterPoint.X,
                Y = CenterPoint.Y - Math.Cos(angel * Math.PI / 180) * r
            };
            return p;
        }

        /// <summary>
        /// Builds a closed band between two concentric circles. The outer arc runs clockwise from
        /// the first to the second outer point, and a line drops to the second inner point. The
        /// inner arc then runs counterclockwise back to the first inner point, and closing the
        /// figure joins it to the start.
        /// </summary>
        private Geometry drawingArc(Point bigCirclefirstPoint, Point bigCirclesecondPoint,
            Point smallCirclefirstPoint, Point smallCirclesecondPoint,
            double bigCircleRadius, double smallCircleRadius, bool isLargeArc)
            {
                PathGeometry path = new PathGeometry();                               
                PathFigure myPathFigure = new PathFigure();
                myPathFigure.IsClosed = true;
                myPathFigure.StartPoint = bigCirclefirstPoint;
                
                ArcSegment arcSegmentBigCircle = new ArcSegment();
                arcSegmentBigCircle.Point = bigCirclesecondPoint;
                arcSegmentBigCircle.IsLargeArc = isLargeArc;
                arcSegmentBigCircle.Size = new Size(bigCircleRadius, bigCircleRadius);
                arcSegmentBigCircle.SweepDirection = SweepDirection.Clockwise;
                
                myPathFigure.Segments.Add(arcSegmentBigCircle);
                LineSegment lineSegment = new LineSegment();
                lineSegment.Point = smallCirclesecondPoint;
                myPathFigure.Segments.Add(lineSegment);                
                
                ArcSegment arcSegmentSmallCircle = new ArcSegment();
                arcSegmentSmallCircle.Point = smallCirclefirstPoint;
                arcSegmentSmallCircle.IsLargeArc = isLargeArc;
                arcSegmentSmallCircle.Size = new Size(smallCircleRadius, smallCircleRadius);
                arcSegmentSmallCircle.SweepDirection = SweepDirection.Counterclockwise;
                myPathFigure.Segments.Add(arcSegmentSmallCircle);
                path.Figures.Add(myPathFigure);
                return path;
            }

        
        /// 根据进度 取得对应圆上的点坐标 再根据图形路径获取几何路径对象

        private Geometry GetGeometry(int i)
        {
            // Arc radius in both directions, matching the radius 50 passed to GetPointByAngel
            // below.
            Size s = new Size(50, 50);//圆半径


            //构造画图所需要的点
            PathFigure myPathFigure = new PathFigure();
            myPathFigure.StartPoint = new Point(60, 10);//起点   
            // Rotation of the arc's ellipse; for a circular arc it has no visible effect.
            double rotationAngle = 360;//旋转度数
            SweepDirection sweepDirection = SweepDirection.Clockwise;//环绕顺序


            // The end sits i percent of the way round. A full ring stops 0.1 degree short of the
            // start, because an arc whose ends coincide draws nothing; so does an i of 0.
            Point endPoint = this.GetPointByAngel(new Point(60,60), 50, Math.Min(i * 3.6, 359.9));
            bool islarge = false;
            // Past half the ring, the clockwise arc is the large one.
            if (i > 50) { islarge = true; }

            // For example, i = 75 gives 270 degrees, end point (10,60) and the large arc, which is
            // three quarters of the ring. The last argument makes the segment stroked.
            ArcSegment myArcSegment = new ArcSegment(endPoint, s, rotationAngle, islarge, sweepDirection, true);
            {
                PathSegmentCollection myPathSegmentCollection = new PathSegmentCollection();

                //将所有的线段添加到路径中

                myPathSegmentCollection.Add(myArcSegment);

                //将路径添加到图形中

                myPathFigure.Segments = myPathSegmentCollection;

                PathFigureCollection myPathFigureCollection = new PathFigureCollection();



                myPathFigureCollection.Add(myPathFigure);

                return new PathGeometry() { Figures = myPathFigureCollection };



            }
        }
        private void loaddata()
        {
            Color myColor ;

            // Bands are 90 and up green, 81 to 89 yellow, 61 to 80 orange, and 60 and below red. A
            // score of 85 gives the Commonly label in yellow.
            if (_remark >= 90)
            {
                txtStats.Text = TryFindResource("Good") as string;
                myColor = Colors.Green;
            }
            else if (_remark > 80)
            {
                txtStats.Text = TryFindResource("Commonly") as string;
                myColor = Colors.Yellow;
            }
            else if (_remark > 60)
            {
                txtStats.Text = TryFindResource("Poor") as string;
                myColor = Colors.Orange;
            }
            else
            {
                txtStats.Text = TryFindResource("Bad") as string;
                myColor = Colors.Red;
            }
           
            //获取当前进度所占用的路径对象
            Remainingprogress.Data = GetGeometry(0);


            //填充路径所经过的点, 即进度展现的地方
            Remainingprogress.Stroke = new SolidColorBrush(Colors.Yellow);

            // 当前进度的圆
            Currentprogress.Data = GetGeometry(_remark);
            // Uses the band colour chosen above, so the arc's colour and the label agree.
            Currentprogress.Stroke = new SolidColorBrush(myColor);
        }
    }
}
