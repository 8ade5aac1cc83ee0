/*
 * Turns table, unit and group names into instances by reflection over the assembly that holds
 * NamesResolver. The constructor records the namespaces of TbAziende, Docs and FilesGroup. Each
 * name is then prefixed with the matching namespace and instantiated, with the session (and, for
 * files, the parent group) as constructor arguments. File names are tried as tables first and as
 * units second, and a name that resolves to neither raises ArgumentException.
 */
using System;
using System.Reflection;
using LorleTec.Sync.Common;

using LorleTec.Sync.One.Tables;
using LorleTec.Sync.One.Units;
using LorleTec.Sync.One.Groups;

namespace LorleTec.Sync.One
{
    public class NamesResolver : LorleTec.Sync.Common.NamesResolverBase
    {
        private string tablesNameSpace;
        private string unitsNameSpace;
        private string groupsNameSpace;
        private System.Reflection.Assembly assembly;


        public NamesResolver()
        {
            Type type;
            int ix;

            // Determino il namespace in modo che è possibile spostare questa classe
            // in qualsiasi namespace: l'importante è che nello stesso namespace ci
            // siano le altre classi riferite per la risoluzione dinamica come
            // Tables.UnitA, Tables.UnitB, ecc...
            type = typeof(TbAziende);
            ix = type.FullName.LastIndexOf('.');
            // Example: a full name "A.B.Tables.TbAziende" gives the prefix "A.B.Tables".
            this.tablesNameSpace = type.FullName.Substring(0, ix);

            type = typeof(Docs);
            ix = type.FullName.LastIndexOf('.');
            this.unitsNameSpace = type.FullName.Substring(0, ix);

            type = typeof(FilesGroup);
            ix = type.FullName.LastIndexOf('.');
            this.groupsNameSpace = type.FullName.Substring(0, ix);


            // Lookups use only this assembly, so resolvable types must be compiled into it.
            this.assembly = typeof(NamesResolver).GetTypeInfo().Assembly;
        }

        public override TableFile ResolveTableFile(SyncSessionBase session, string name)
        {
            // Imposto il parent nullo
            return this.ResolveTableFile(session, name, null);
        }

        /// <summary>
        /// A name present in both the table and unit namespaces always resolves to the table class.
        /// </summary>
        public override TableFile ResolveTableFile(SyncSessionBase session, string name, TableFilesGroup parentGroup)
        {

            string tablePath;
            TableFile tableFile = null;

            // Provo prima a trattarla come tabella
            tablePath = this.tablesNameSpace + "." + name;
            // Assembly.CreateInstance returns null when no type has this exact, case-sensitive
            // name, and the cast yields null if the type is not a TableFile; a type found without
            // a public (session, parentGroup) constructor throws instead of falling back.
            tableFile = this.assembly.CreateInstance(tablePath, false, System.Reflection.BindingFlags.CreateInstance | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public, null, new object[] { session, parentGroup }, null, null) as TableFile;
            if (tableFile == null)
            {
                    // Se non è una tabella la tratto come unità
                    tablePath = this.unitsNameSpace + "." + name;
                    tableFile = this.assembly.CreateInstance(tablePath, false, System.Reflection.BindingFlags.CreateInstance | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public, null, new object[] { session, parentGroup }, null, null) as TableFile;
                    if (tableFile == null)
                    {
                        throw new System.ArgumentException(string.Format("Tabella/unità '{0}' non supportata", name));
                    }
            }
            return tableFile;
        }

        public override TableFilesGroup ResolveTableFilesGroup(SyncSessionBase session, string name)
        {
            string groupPath;
            TableFilesGroup tableFilesGroup = null;
            groupPath = this.groupsNameSpace + "." + name;
            // Groups are created with the session as their only constructor argument.
            tableFilesGroup = this.assembly.CreateInstance(groupPath, false, System.Reflection.BindingFlags.CreateInstance | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public, null, new object[] { session }, null, null) as TableFilesGroup;
            if (tableFilesGroup == null)
            {
                throw new System.ArgumentException(string.Format("Gruppo tabelle '{0}' non supportato", name));
            }
            return tableFilesGroup;
        }
    }
}
