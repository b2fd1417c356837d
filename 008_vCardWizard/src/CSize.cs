/*
 * Extra size of the wizard window beyond its default, in pixels; null means not resized. The pages
 * add one list row per 80 pixels of extra height.
 */
namespace vCardWizard
{
    public class CSize
    {
        public double cx;
        public double cy;

        public CSize(double cx, double cy)
        {
            this.cx = cx;
            this.cy = cy;
        }
    }
}
