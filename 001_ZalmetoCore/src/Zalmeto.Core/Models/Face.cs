/*
 * Records one detected face: its position, width and angle in an image, related file paths and the
 * linked contact.
 */
using System;

namespace Zalmeto.Core.Models
{
    public class Face
    {
        public Guid Id { get; private set; }

        /// <summary>
        /// Without an argument Id is Guid.Empty; the private setter fixes Id once the object is
        /// constructed.
        /// </summary>
        public Face()
        {
            Id = Guid.Empty;
        }

        public Face(Guid id)
        {
            Id = id;
        }

        public int OID { get; set; }

        public int X { get; set; }

        public int Y { get; set; }

        public int Width { get; set; }

        public double Angle { get; set; }

        public string LocalFilePath { get; set; }

        public string DortarioUri { get; set; }

        public string FaceImageFilePath { get; set; }

        public Contact Contact { get; set; }
    }
}
