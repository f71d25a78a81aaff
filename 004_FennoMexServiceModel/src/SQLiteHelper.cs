/*
 * Keeps policy application records in FennoMex.db, a local SQLite file in the Personal folder,
 * through sqlite-net. The constructor opens the connection and creates the PolicyApplications
 * table, and every other method uses that one db connection. Each method catches its own errors,
 * logs to the console and returns null or false rather than throwing. Saving is an upsert keyed on
 * IDNumber, found through the substring search and then matched exactly.
 */
using FennoMex.ServiceModel.Operations;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FennoMex.ServiceModel
{
    public class SQLiteHelper
    {
        #region Properties

        public string SQLiteDBName
        {
            get
            {
                return "FennoMex.db";
            }
        }

        public string LibPath { get; set; }
        public SQLiteConnection db { get; set; }

        #endregion

        #region SQLite Database Setups

        /// <summary>
        /// If opening fails, db stays null, and later calls throw inside their own try blocks, so
        /// they log and return null or false.
        /// </summary>
        public SQLiteHelper()
        {
            try
            {
                LibPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                var dbloc = System.IO.Path.Combine(LibPath, SQLiteDBName);
                // The false argument is sqlite-net's storeDateTimeAsTicks, so AppDate is stored as
                // text rather than ticks.
                db = new SQLiteConnection(dbloc, false);
                CheckIfTableExist(db);
            }
            catch (Exception ex)
            {
                Console.WriteLine("SQLiteHelper exc: " + ex.Message);
            }
        }

        private void CheckIfTableExist(SQLiteConnection database)
        {
            CreatePolicyApplicationTable();
        }

        public void CreatePolicyApplicationTable()
        {
            try
            {
                // CreateTable creates the table only if it is missing and adds any new columns, so
                // running it on every start keeps existing rows.
                db.CreateTable<DatabaseObject>();
                Console.WriteLine("Database Created");
            }
            catch (Exception e)
            {
                Console.WriteLine("Database Not Created");
                Console.WriteLine(e.Message);
            }
        }

        public void InsertPolicyApplication(DatabaseObject policyApplication)
        {
            try

            {
                // The stored row with exactly this ID supplies the Id, so Update overwrites that
                // row instead of adding a second one. If the search returned null, FirstOrDefault
                // throws and nothing is written.
                var record = SearchPolicyApplicationDatabase(policyApplication.IDNumber).FirstOrDefault(x => x.IDNumber == policyApplication.IDNumber);
                // The search is case-insensitive and substring-based, but this match is exact.
                // Saving "12" when "312" and "12" both exist updates "12". Saving "ab12" when only
                // "AB12" exists finds no match and inserts a second row.
                if (record == null)
                {
                    db.Insert(policyApplication);
                }
                else
                {
                    policyApplication.Id = record.Id;
                    db.Update(policyApplication);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("insertPublication: " + e.Message);
            }
        }

        public bool DeletePolicyApplication(string idNumber)
        {
            try
            {
                var record = SearchPolicyApplicationDatabase(idNumber).FirstOrDefault(x => x.IDNumber == idNumber);
                if (record == null)
                { return false; }
                else
                {
                    // Deletes by primary key, so only the first exact match is removed if several
                    // rows share the IDNumber.
                    db.Delete<DatabaseObject>(record.Id);
                    return true;
                }

            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return false;
            }

        }

        public bool DeleteAllApplications()
        {
            try
            {
                db.DeleteAll<DatabaseObject>();

                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return false;
            }

        }
        /// <summary>
        /// Deletes rows whose IDNumber equals any entry in a comma-separated list, binding each
        /// entry as its own ? parameter. For example, "'A1', 'B''2', C3" becomes ?,?,? with the
        /// values A1, B'2 and C3. An empty list returns true without running a query.
        /// </summary>
        public bool DeleteSelectedPolicyApplciations(string idNumber)
        {
            try
            {
                object[] ids = ParseIdList(idNumber);
                if (ids.Length == 0)
                {
                    return true;
                }
                string placeholders = string.Join(",", Enumerable.Repeat("?", ids.Length));
                SQLiteCommand command = db.CreateCommand("DELETE FROM PolicyApplications WHERE IDNumber IN (" + placeholders + ")", ids);
                command.ExecuteNonQuery();
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return false;
            }
        }

        private static object[] ParseIdList(string idList)
        {
            var ids = new List<object>();
            if (string.IsNullOrEmpty(idList))
            {
                return ids.ToArray();
            }
            foreach (var part in idList.Split(','))
            {
                var value = part.Trim();
                // Only values wrapped in single quotes are unquoted, with doubled quotes
                // collapsed. The quoted empty value '' becomes an empty string and is kept, while
                // a blank part is skipped.
                if (value.Length >= 2 && value[0] == '\'' && value[value.Length - 1] == '\'')
                {
                    value = value.Substring(1, value.Length - 2).Replace("''", "'");
                }
                else if (value.Length == 0)
                {
                    continue;
                }
                ids.Add(value);
            }
            return ids.ToArray();
        }

        /// <summary>
        /// Returns an empty list for an empty table and null only when the read fails.
        /// </summary>
        public List<DatabaseObject> GetAllPolicyApplications()
        {
            List<DatabaseObject> list = null;
            try
            {
                list = db.Table<DatabaseObject>().ToList();
            }
            catch (Exception e)
            {
                Console.WriteLine("readDatabase" + e.Message);
            }
            return list;
        }

        public List<DatabaseObject> SearchPolicyApplicationDatabase(string search)
        {
            List<DatabaseObject> SearchList = null;
            try
            {
                string query = "Select * FROM PolicyApplications WHERE LOWER(IDNumber) LIKE LOWER(?)";
                // The search text goes into the LIKE pattern without escaping, so a % or _ in it
                // acts as a wildcard.
                SearchList = db.Query<DatabaseObject>(query, "%" + search + "%");
            }
            catch (Exception e)
            {
                Console.WriteLine("readDatabase" + e.Message);
            }
            return SearchList;
        }

        #endregion
    }

    /// <summary>
    /// The raw SQL above names PolicyApplications and IDNumber directly, so this table name and
    /// column must stay in step with those queries.
    /// </summary>
    [Table("PolicyApplications")]
    public class DatabaseObject
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string IDNumber { get; set; }
        public DateTime AppDate { get; set; }
        public string Value { get; set; }
    }
}
