/*
 * Supplies the current user's face-classifier identifier and file name. The first time a user has
 * no classifier, it creates one and saves it in the local database. Subclasses supply only the
 * file path.
 */
using System;

namespace Zalmeto.Core.Plugins.FaceDetector
{
    using Zalmeto.Core.Models;
    using Zalmeto.Core.Plugins.ZalmetoServiceCore;
    using Zalmeto.Core.Plugins.LocalDB;

    public abstract class FaceConfigurationBase : IFaceConfiguration
    {
        private readonly IZalmetoService _zalmetoService;

        private readonly ILocalDB _localDb;

        protected FaceConfigurationBase(IZalmetoService zalmetoService, ILocalDB localDb)
        {
            this._zalmetoService = zalmetoService;
            this._localDb = localDb;
        }

        /// <summary>
        /// Every read queries the local database. On a miss, it saves a new classifier with a fresh
        /// Guid, so later reads return that same id. The Guid is returned without hyphens, as 32
        /// hex digits.
        /// </summary>
        public string ClassifierId
        {
            get
            {
                var classifier = this._localDb.GetClassifierByUserId(this._zalmetoService.GetUserId());
                if (null != classifier)
                {
                    return classifier.Id.ToString().Replace("-", string.Empty);
                }

                classifier = new FaceClassifier
                {
                    UserId = this._zalmetoService.GetUserId(),
                    Id = Guid.NewGuid()
                };

                this._localDb.UpdateOrSaveClassifier(classifier);

                return classifier.Id.ToString().Replace("-", string.Empty);
            }
        }

        public string ClassifierFileName
        {
            get
            {
                // Yields classifier.<32 hex digits>.xml. Reading it can create the classifier
                // record through ClassifierId.
                return string.Format("classifier.{0}.xml", this.ClassifierId);
            }
        }

        public abstract string ClassifierFilePath { get; }
    }
}
