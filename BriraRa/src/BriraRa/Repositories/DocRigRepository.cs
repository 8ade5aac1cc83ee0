/*
 * Stores the rows of one document together with their detail lines, and keeps stock progressives
 * in step with those rows. Each DocRig created here is bound to the document given to the
 * constructor, and GetAll reads only that document's rows. Create, Update and Delete each run
 * inside a transaction scope. Detail lines and the row are written there, then UpdateProgMag adds
 * or reverses the row's quantities through ProgrMagRepository, taking each cause's sign from
 * TbCauMagRepository. The public overrides build fresh helper repositories on the same storage,
 * while the longer overloads let a caller pass its own.
 */
using One.Core.Data;
using BriraRa.Constants;
using BriraRa.Entities;
using One.Repositories;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using LorleTec.Core;

namespace BriraRa.Repositories
{
    public class DocRigRepository : OneRepository<DocRig, DocRigKey>
    {
        /// <summary>
        /// Owning document: its key filters GetAll, and it is handed to every DocRig instance this
        /// repository creates.
        /// </summary>
        Documento doc;

        public DocRigRepository(Documento doc, One.Repositories.OneStorage storage) : base(storage) 
        {
            this.doc = doc;
        }


        protected override DocRig CreateEntityInstance(DocRigKey key)
        {
            return new DocRig(doc, key);
        }

        protected override DocRig CreateEntityInstance()
        {
            return new DocRig(doc);
        }

        /// <summary>
        /// Extends the base select for the document's Az with the other key parts, casting Anno to
        /// int before quoting, and sorts by Ord then Riga.
        /// </summary>
        public override IEnumerable<DocRig> GetAll()
        {
            using (var cmd = GetCommandSelectAll(doc.Key.Az))
            {
                cmd.CommandText += 
                    string.Format(" AND Tipo = {0} AND Anno = {1} AND Serie = {2} AND Nr = {3} ORDER BY Ord,Riga", 
                        doc.Key.Tipo.ToSql(), 
                        ((int)doc.Key.Anno).ToSql(), 
                        doc.Key.Serie.ToSql(), 
                        doc.Key.Nr.ToSql());

                return base.GetAll(cmd);
            }
        }

        /// <summary>
        /// Each public override builds new helper repositories on this storage and delegates to the
        /// overload that takes them. A caller writing many rows can call that overload directly and
        /// share one set of helpers.
        /// </summary>
        public override void Create(DocRig entity)
        {
            ProgrMagRepository reposProgrMag = new ProgrMagRepository((OneStorage)storage);
            TbCauMagRepository reposTbCauMag = new TbCauMagRepository((OneStorage)storage);
            DocRigDetRepository reposDocRigDet = new DocRigDetRepository((OneStorage)storage);

            Create(entity, reposDocRigDet, reposProgrMag, reposTbCauMag);
        }

        public override int Update(DocRig entity)
        {
            ProgrMagRepository reposProgrMag = new ProgrMagRepository((OneStorage)storage);
            TbCauMagRepository reposTbCauMag = new TbCauMagRepository((OneStorage)storage);
            DocRigDetRepository reposDocRigDet = new DocRigDetRepository((OneStorage)storage);

            return Update(entity, reposDocRigDet, reposProgrMag, reposTbCauMag);
        }

        public override int Delete(DocRig entity)
        {
            ProgrMagRepository reposProgrMag = new ProgrMagRepository((OneStorage)storage);
            TbCauMagRepository reposTbCauMag = new TbCauMagRepository((OneStorage)storage);
            DocRigDetRepository reposDocRigDet = new DocRigDetRepository((OneStorage)storage);

            return Delete(entity, reposDocRigDet, reposProgrMag, reposTbCauMag);
        }

        /// <summary>
        /// Rejects an entity that already exists, writes the row before its detail lines, then adds
        /// the row's quantities to the progressives. The scope is completed only when every step
        /// finishes without an exception. A detail line that already exists throws after the row
        /// and earlier lines were written, so the scope is left uncompleted.
        /// </summary>
        public void Create(DocRig entity, DocRigDetRepository reposDocRigDet, ProgrMagRepository reposProgrMag, TbCauMagRepository reposTbCauMag)
        {
            using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required))
            {
                if (entity.Exists)
                {
                    throw new EntityException(entity, string.Format("Stato entity (DocRig) non valido, richiesto create per {0} ma l'entity esiste", entity.Key.ToString()));
                }

                base.Create(entity);

                foreach (DocRigDet rigOV in entity.DocRigDets)
                {
                    if (rigOV.Exists)
                    {
                        throw new EntityException(entity, string.Format("Stato entity (DocRigDet) non valido, richiesto create per {0} ma l'entity esiste", rigOV.Key.ToString()));
                    }
                    reposDocRigDet.Create(rigOV);
                }

                UpdateProgMag(entity, UpdateProgrMagMode.InsertOrUpdate, reposProgrMag, reposTbCauMag);

                scope.Complete();
            }
        }

        /// <summary>
        /// The result sums the counts reported for deleted and updated detail lines, one for each
        /// newly created line, and the row's own update count.
        /// </summary>
        public int Update(DocRig entity,DocRigDetRepository reposDocRigDet, ProgrMagRepository reposProgrMag, TbCauMagRepository reposTbCauMag)
        {
            int result = 0;

            using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required))
            {
                // Removed detail lines are handled first, then the remaining lines are updated or
                // inserted depending on Exists.
                foreach (DocRigDet rigDet in entity.GetChangedRows(ChangeTypes.Deleted))
                {
                    result += reposDocRigDet.Delete(rigDet);
                }

                foreach (DocRigDet rigDet in entity.DocRigDets)
                {
                    if (rigDet.Exists)
                    {
                        result += reposDocRigDet.Update(rigDet);
                    }
                    else
                    {
                        reposDocRigDet.Create(rigDet);
                        result++;
                    }
                }

                // Reversing the stored values before applying the new ones leaves only the
                // difference. For example, original quantity 10 and new quantity 12 under a '+'
                // cause give -10 then +12, a net +2. A row that is not yet stored has nothing to
                // reverse.
                if (entity.Exists)
                {
                    UpdateProgMag(entity.OriginalValue, UpdateProgrMagMode.Delete, reposProgrMag, reposTbCauMag);
                }

                result += base.Update(entity);

                UpdateProgMag(entity, UpdateProgrMagMode.InsertOrUpdate, reposProgrMag, reposTbCauMag);

                scope.Complete();
            }

            return result;
        }

        /// <summary>
        /// Deletes the removed and the remaining detail lines, reverses the stored row's
        /// quantities, then deletes the row last. The result sums every affected count.
        /// </summary>
        public int Delete(DocRig entity, DocRigDetRepository reposDocRigDet, ProgrMagRepository reposProgrMag, TbCauMagRepository reposTbCauMag)
        {
            int result = 0;

            using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required))
            {
                foreach (DocRigDet rigDet in entity.GetChangedRows(ChangeTypes.Deleted))
                {
                    result += reposDocRigDet.Delete(rigDet);
                }

                foreach (DocRigDet rigOV in entity.DocRigDets)
                {
                    result += reposDocRigDet.Delete(rigOV);
                }

                if (entity.Exists) 
                {
                    UpdateProgMag(entity.OriginalValue, UpdateProgrMagMode.Delete, reposProgrMag, reposTbCauMag);
                }

                result += base.Delete(entity);

                scope.Complete();
            }

            return result;
        }

        /// <summary>
        /// Applies one row to two progressives: first the store CodMag with cause CodCau, then the
        /// counterpart store CodMagContr with cause CodCauContr. For OV documents the quantity goes
        /// only into qtaMagIn and qtaMagOut is 0. Otherwise qtaMagIn is 0 and qtaMagOut takes the
        /// cause's sign, or is 0 when the cause is empty or its sign is neither '+' nor '-'. Delete
        /// mode negates both values before the same call.
        /// </summary>
        void UpdateProgMag(DocRigEntity rig, UpdateProgrMagMode mode, ProgrMagRepository reposProgrMag, TbCauMagRepository reposTbCauMag)
        {

            decimal qtaMagOut;
            decimal qtaMagIn;
            // The comparison ignores case, so 'ov' also counts as an order row.
            bool isOV = string.Compare(rig.DocTipo, "OV", true) == 0;

            string strCau = null;
            string strSign = null;

            string strCauVV = null;
            string strSignVV = null;


            if (isOV)
            {
                //rigo di un doc OV, quantità solo in ordinato
                qtaMagOut = 0;
                qtaMagIn = rig.QtaMag;
            }
            else
            {
                qtaMagIn = 0;
                string cau = rig.CodCau;
                //ottimizzazione con uso di memoria per calcolo segno
                if (string.IsNullOrEmpty(cau))
                {
                    strSign = "";
                }
                else if (strSign == null || cau != strCau)
                {
                    strSign = reposTbCauMag.GetSign(new TbCauMagKey(rig.Key.Az, cau));
                }
                strCau = cau;

                // Example: QtaMag 5 with sign '-' gives qtaMagOut -5, which becomes +5 in Delete
                // mode.
                switch (strSign)
                {
                    case "+":
                        qtaMagOut = +rig.QtaMag;
                        break;

                    case "-":
                        qtaMagOut = -rig.QtaMag;
                        break;

                    default:
                        qtaMagOut = 0;
                        break;
                }
            }

            switch (mode)
            {
                case UpdateProgrMagMode.Delete:
                    qtaMagOut = -qtaMagOut;
                    qtaMagIn = -qtaMagIn;
                    // Falls through into the InsertOrUpdate branch, so both modes share one
                    // UpdateMobEsis call.
                    goto case UpdateProgrMagMode.InsertOrUpdate;

                case UpdateProgrMagMode.InsertOrUpdate:
                    reposProgrMag.UpdateMobEsis(rig.Key.Az, rig.CodArt, rig.CodMag, qtaMagOut, qtaMagIn);
                    break;

                default:
                    throw new InvalidOperationException(string.Format("UpdateMode {0} non supportato", mode));
            }

            // Same computation for the counterpart store, using the sign of CodCauContr. An OV row
            // adds its quantity to qtaMagIn here as well.
            if (isOV)
            {
                qtaMagIn = rig.QtaMag;
                qtaMagOut = 0;
            }
            else
            {
                qtaMagIn = 0;
                string cau = rig.CodCauContr;
                //ottimizzazione con uso di memoria per calcolo segno
                if (string.IsNullOrEmpty(cau))
                {
                    strSignVV = "";
                }
                else if (strSignVV == null || cau != strCauVV)
                {
                    strSignVV = reposTbCauMag.GetSign(new TbCauMagKey(rig.Key.Az, cau));
                }
                strCauVV = cau;

                switch (strSignVV)
                {
                    case "+":
                        qtaMagOut = +rig.QtaMag;
                        break;

                    case "-":
                        qtaMagOut = -rig.QtaMag;
                        break;

                    default:
                        qtaMagOut = 0;
                        break;
                }
            }


            switch (mode)
            {
                case UpdateProgrMagMode.Delete:
                    qtaMagOut = -qtaMagOut;
                    qtaMagIn = -qtaMagIn;
                    goto case UpdateProgrMagMode.InsertOrUpdate;

                case UpdateProgrMagMode.InsertOrUpdate:
                    reposProgrMag.UpdateMobEsis(rig.Key.Az, rig.CodArt, rig.CodMagContr, qtaMagOut, qtaMagIn);
                    break;

                default:
                    throw new InvalidOperationException(string.Format("UpdateMode {0} non supportato", mode));
            }


        }
    }
}
