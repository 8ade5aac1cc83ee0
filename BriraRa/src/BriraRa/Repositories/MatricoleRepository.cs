/*
 * Loads Matricola rows for the Az of the current profile whose UltAnaTipo and UltAnaCod match the
 * given key, newest RifDocData first, wrapping any failure in ReadEntityException.
 */
using Android.Annotation;
using One.Core.Data;
using One.Repositories;
using BriraRa.Data;
using BriraRa.Entities;
using System;
using System.Collections.Generic;
using System.Data.Common;
using LorleTec.Core;

namespace BriraRa.Repositories
{

    public class MatricoleRepository : OneRepository<Matricola, MatricolaKey>
    {
        public IEnumerable<Matricola> GetAll(AnagKey anagKey)
        {
            try
            {
                using (var command = GetCommandSelectAll(Application.Current.CurrentProfile.CodAz))
                {
                    // Appended to the select-all command for that Az; rows come newest RifDocData
                    // first.
                    command.CommandText += $" and UltAnaTipo = {Conversions.ToSql(anagKey?.Tipo)} and UltAnaCod={Conversions.ToSql(anagKey?.Cod)} order by RifDocData DESC";
                    return GetAll(command);
                }
            }
            catch (Exception excep)
            {
                // Any failure is rethrown as ReadEntityException with the type Anag and the
                // original exception.
                throw new ReadEntityException(typeof(Anag), excep);
            }
        }
        public MatricoleRepository(OneStorage storage)
            : base(storage)
        {
        }
    }
}
