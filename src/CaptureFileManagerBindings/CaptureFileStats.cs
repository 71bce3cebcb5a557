/*
 * Plain data record holding a capture's device, application and API names, its size and an image.
 */
using System.Drawing;

namespace CaptureFileManagerBindings
{
    public class CaptureFileStats
    {
        public string device; /* device name */
        public string application; /* application name */
        public string api; /* API */

        public long size;

        public Image picture;
    }
}
