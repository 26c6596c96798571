/*
 * Connect area entry pairing an area code with a display name, with ToString joining them for
 * display.
 */
namespace LANTAVO.Desktop.RestfulService.ConnectArea
{
    public class ConnectAreaInfo
    {
        public string Area { get; set; }

        public string ConnectAreaName { get; set; }

        /// <summary>
        /// A blank name returns the area alone, or empty if both are blank. With a name, the result
        /// is area + " " + name, so "CN" and "East" give "CN East", and a null area gives " East".
        /// </summary>
        public override string ToString()
        {
            string area = Area;
            string name = ConnectAreaName;
            if (string.IsNullOrWhiteSpace(name))
            {
                if (!string.IsNullOrWhiteSpace(area))
                {
                    return area;
                }
                else
                {
                    return string.Empty;
                }
            }
            else
            {
                return area + " " + name;
            }
        }
    }
}
