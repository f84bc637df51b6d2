/*
 * Pairs a Guid identifier with a user id string; both are plain get/set properties.
 */
using System;

namespace Zalmeto.Core.Models
{
    public class FaceClassifier
    {
        public Guid Id
        {
            get { return _id; }
            set { _id = value; }
        }

        private Guid _id;

        public string UserId
        {
            get { return _userId; }
            set { _userId = value; }
        }

        private string _userId;
    }
}
