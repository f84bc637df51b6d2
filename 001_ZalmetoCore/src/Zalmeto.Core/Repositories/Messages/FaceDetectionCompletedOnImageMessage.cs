/*
 * Carries an image object, the Rectangle regions found in it and a set of cropped images through
 * the messenger. The image and crops are typed object, so any platform image type fits, and
 * FacesDetected is a public field rather than a property.
 */
using System.Collections.Generic;
using Cirrious.MvvmCross.Plugins.Messenger;
using Zalmeto.Core.Models;

namespace Zalmeto.Core.Repositories.Messages
{
    public class FaceDetectionCompletedOnImageMessage : MvxMessage
    {

        public object Bitmap { get; set; }
        public IEnumerable<Rectangle> FacesDetected;
        public IEnumerable<object> CroppedFaces { get; set; }

        public FaceDetectionCompletedOnImageMessage(object sender, object bitmap, IEnumerable<Rectangle> faces,IEnumerable<object> cropped)
            : base(sender)
        {
            Bitmap = bitmap;
            FacesDetected = faces;
            CroppedFaces = cropped;
        }
    }
}
