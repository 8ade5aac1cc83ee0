/*
 * Extends the forms profile with an agent code and a password, plus helper records TbAgente,
 * TbAgentePadre and TbMag. The constructor fixes the database file name to One.db and creates the
 * Catalogo and ResourceFiles folders under the base path. Initialize needs CodAz and CodAge to be
 * set first. It loads the three records, each defaulting to an empty instance on failure, then
 * registers barcode definitions with the LorleTec barcode utility.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BriraRa.Repositories;
using One.Core.Data;
using LorleTec.Core.Utils;

namespace BriraRa.Entities
{
    public class ProfileConfiguration : One.Forms.ProfileConfiguration
    {
        public ProfileConfiguration(string area, string userPrivateDataPath, DbEngine dbEngineType)
            : base(area, userPrivateDataPath, "One.db", dbEngineType)
        {
            // Directory.CreateDirectory also creates missing parent folders; the Exists check
            // skips the call when the folder is already there.
            if (!Directory.Exists(CatalogPath))
            {
                Directory.CreateDirectory(CatalogPath);
            }

            if (!Directory.Exists(ResourceFilesPath))
            {
                Directory.CreateDirectory(ResourceFilesPath);
            }
        }

        public string PublicationName
        {
            get
            {
                // An empty area, or 'one' in any case, gives OneMob01; any other area is appended,
                // e.g. area 'north' gives 'OneMob-north'.
                if (!string.IsNullOrEmpty(area) && string.Compare(area, "one", ignoreCase: true) != 0)
                {
                    return "OneMob-" + area;
                }
                else
                {
                    return "OneMob01";
                }
            }
        }

        private string codAge;
        public string CodAge
        {
            get { return codAge; }
            set
            {
                SetAndNotifyIfChanged(ref codAge, value);
            }
        }

        private string password;
        public string Password
        {
            get { return password; }
            set
            {
                SetAndNotifyIfChanged(ref password, value);
            }
        }

        public TbAgente TbAgente { get; internal set; }

        public TbAgente TbAgentePadre { get; internal set; }

        public TbMag TbMag { get; internal set; }

        public string CatalogPath
        {
            get
            {
                return Path.Combine(basePath, "Catalogo");
            }
        }

        public string ResourceFilesPath
        {
            get
            {
                return Path.Combine(basePath, "ResourceFiles");
            }
        }

        /// <summary>
        /// Inizializza alcune proprietà di aiuto
        /// </summary>
        internal void Initialize()
        {
            TbAgente tbAgente = null;
            try
            {
                // Any read failure is swallowed and the property falls back to a new TbAgente, so
                // TbAgente is never null after Initialize.
                tbAgente = new TbAgentiRepository(Application.Current.One).Read(new TbAgenteKey(CodAz, CodAge));
            }
            catch (Exception)
            {
            }
            TbAgente = tbAgente ?? new TbAgente();

            try
            {
                tbAgente = new TbAgentiRepository(Application.Current.One).ReadTbAgentePadre(new TbAgenteKey(CodAz, CodAge));
            }
            catch (Exception)
            {
            }
            TbAgentePadre = tbAgente ?? new TbAgente();

            TbMag tbMag = null;
            try
            {
                // Depends on TbAgente being assigned above, since the TbMag code comes from
                // TbAgente.CodMag.
                tbMag = new TbMagRepository(Application.Current.One).Read(new TbMagKey(CodAz, TbAgente.CodMag));
            }
            catch
            {
            }
            TbMag = tbMag ?? new TbMag();

            //!!PATCH per caricare le definizioni x il barcode
            try
            {
                var barcodeDefinitions = new TbStrBarRepository(Application.Current.One).GetAll();

                var listCodeDefinition = new List<CodeDefinition>();
                foreach (var def in barcodeDefinitions)
                {
                    // Only definitions with a non-empty Defin and StaRec 0 are kept; Tipo 1 maps
                    // to Cle and every other Tipo maps to Arc.
                    if (!string.IsNullOrEmpty(def.Defin) && def.StaRec == 0)
                    {
                        var type = BarcodeDefinitionTypes.Arc;
                        if (def.Tipo == 1)
                            type = BarcodeDefinitionTypes.Cle;

                        var code = new CodeDefinition(def.Defin, type, def.Sep, def.AnaTipo, def.AnaCod, def.CodDocTipo, def.CodUm, 0, 0, "");
                        listCodeDefinition.Add(code);
                    }
                }

                // Fully qualified because Barcode alone would resolve to BriraRa.Entities.Barcode
                // inside this namespace; any exception while reading or registering is ignored.
                LorleTec.Core.Utils.Barcode.Initialize(listCodeDefinition);
            }
            catch
            {
            }
        }

        public override bool Equals(object obj)
        {
            var other = obj as ProfileConfiguration;
            if (other == null)
            {
                return false;
            }
            // Equal only when the base comparison holds and the agent code, password and both
            // folder paths match.
            return base.Equals(obj) &&
            this.CodAge == other.CodAge &&
            this.Password == other.Password &&
            this.CatalogPath == other.CatalogPath &&
            this.ResourceFilesPath == other.ResourceFilesPath;
        }
    }
}
