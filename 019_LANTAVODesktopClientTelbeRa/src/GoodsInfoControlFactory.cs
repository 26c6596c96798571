/*
 * Maps a goods type string to a new card control. Only three exact, case-sensitive literals are
 * recognized; any other value, including null, returns null, so callers must check the result.
 */
namespace LANTAVO.Desktop.Client.TelbeRa
{
    class GoodsInfoControlFactory
    {
        public static GoodsInfoControl GetGoodsInfoControl(string type)
        {
            if (type == "mall_course")
            {
                return new CourseInfoControl();
            }
            else if (type == "mall_coursepackage")
            {
                return new CoursePackageInfoControl();
            }
            else if (type == "mall_service")
            {
                return new ServiceInfoControl();
            }
            return null;
        }
    }
}
