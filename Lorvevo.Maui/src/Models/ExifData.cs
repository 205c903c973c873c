/*
 * Carries a photo's metadata: camera make and model, exposure time and bias, aperture and
 * f-number, focal length, ISO, resolution, width and height, file name and size, description and
 * shooting date. Every field is a string, so numbers and dates are kept as text and are never
 * parsed here.
 */
namespace Lorvevo.Models
{
    public class ExifData
    {
        public string Description { get; set; }

        public string ApertureValue { get; set; }

        public string FileName { get; set; }

        public string FileSize { get; set; }

        public string Make { get; set; }

        public string Model { get; set; }

        public string ExposureTime { get; set; }

        public string Width { get; set; }

        public string Height { get; set; }

        public string FocalLength { get; set; }

        public string ExposureBias { get; set; }

        public string Iso { get; set; }

        public string XResolution { get; set; }

        public string YResolution { get; set; }

        public string ShootingDate { get; set; }

        public string FNumber { get; set; }
    }
}
