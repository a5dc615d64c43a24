using System;
using System.Collections.Generic;
using System.IO;
using BeldeLix.Console.Comm;
using BeldeLix.Console.Comm.Client;
using BeldeLix.Console.Solution;

namespace BeldeLix.Console.Launcher
{
    /// <summary>
    /// SQL run on the host of a solution with the database's own tool (sqlplus for Oracle, sqlcmd for SQL Server).
    /// </summary>
    public static class SqlHelper
    {
        /// <summary>
        /// Id of the folder's user (Oracle) or schema (SQL Server) in the solution's database; 0 when it is missing,
        /// can't be read or the database is of another type. The folder name is passed to the tool as a variable.
        /// </summary>
        public static int GetSchemaId(string pstrFolder, ISadFsq pSadFsq, SolutionHelper pSolutionHelper)
        {
            string strQuery;
            switch (pSolutionHelper.AdxSolution.ComponentDatabase.Type)
            {
                case "ORACLE":
                    strQuery = "SET HEADING OFF FEEDBACK OFF VERIFY OFF PAGESIZE 0\nSELECT user_id FROM all_users WHERE username = '&1';\nEXIT;\n";
                    break;
                case "SQLSERVER":
                case "AZUREPOOL":
                    strQuery = "SET NOCOUNT ON;\nSELECT schema_id FROM sys.schemas WHERE name = '$(FOLDER)';\n";
                    break;
                default:
                    return 0;
            }
            int.TryParse(RunSql(pSadFsq, pSolutionHelper, strQuery, pstrFolder)?.Trim(), out int nId);
            return nId;
        }

        /// <summary>
        /// Runs the queries (null ones are skipped) and returns what they print, one row a line.
        /// </summary>
        public static string ExecuteQuery(ISadFsq pSadFsq, SolutionHelper pSolutionHelper, List<string> plstQueries)
        {
            List<string> lstLines = new List<string>();
            bool bOracle = pSolutionHelper.AdxSolution.ComponentDatabase.Type == "ORACLE";
            lstLines.Add(bOracle ? "SET HEADING OFF FEEDBACK OFF PAGESIZE 0" : "SET NOCOUNT ON;");
            lstLines.AddRange(plstQueries.FindAll(p => p != null));
            if (bOracle)
            {
                lstLines.Add("EXIT;");
            }
            return RunSql(pSadFsq, pSolutionHelper, string.Join("\n", lstLines) + "\n", null) ?? string.Empty;
        }

        /// <summary>
        /// Runs an SQL file of the host and returns what it prints.
        /// </summary>
        public static string ExecuteQuery(ISadFsq pSadFsq, string pstrRemoteSqlFile, SolutionHelper pSolutionHelper)
        {
            return RunSqlFile(pSadFsq, pSolutionHelper, pstrRemoteSqlFile, null) ?? string.Empty;
        }

        /// <summary>
        /// Queries that drop the user of a folder (its schema on Oracle, pstrSchema, is that user) with its objects, and its
        /// data and index tablespaces. The main folder pstrMainFolder and its roles stay.
        /// </summary>
        public static List<string> GenerateDropQueriesOracle(string pstrSchema, string pstrUser, string pstrDataTablespace, string pstrIndexTablespace, string pstrMainFolder)
        {
            return new List<string>
            {
                "DROP USER " + QuoteOracle(pstrUser) + " CASCADE;",
                "DROP TABLESPACE " + QuoteOracle(pstrDataTablespace) + " INCLUDING CONTENTS AND DATAFILES;",
                "DROP TABLESPACE " + QuoteOracle(pstrIndexTablespace) + " INCLUDING CONTENTS AND DATAFILES;",
                "EXIT;"
            };
        }

        /// <summary>
        /// Queries that drop the views, tables and sequences of a folder's schema (id pnSchemaId), then the schema.
        /// </summary>
        public static List<string> GenerateDropQueriesSqlServer(string pstrSchema, int pnSchemaId)
        {
            string strDrop = " + QUOTENAME(SCHEMA_NAME(schema_id)) + N'.' + QUOTENAME(name) + N';' FROM ";
            string strWhere = " WHERE schema_id = " + pnSchemaId + ";";
            return new List<string>
            {
                "DECLARE @sql NVARCHAR(MAX) = N'';",
                "SELECT @sql = @sql + N'DROP VIEW '" + strDrop + "sys.views" + strWhere,
                "SELECT @sql = @sql + N'DROP TABLE '" + strDrop + "sys.tables" + strWhere,
                "SELECT @sql = @sql + N'DROP SEQUENCE '" + strDrop + "sys.sequences" + strWhere,
                "EXEC sp_executesql @sql;",
                "DROP SCHEMA [" + pstrSchema.Replace("]", "]]") + "];"
            };
        }

        /// <summary>
        /// Writes the queries into the local file pstrLocalFile and the same text into pstrRemoteFile on the host; false when it fails.
        /// </summary>
        public static bool GenerateFile(ISadFsq pSadFsq, SolutionHelper pSolutionHelper, string pstrLocalFile, string pstrRemoteFile, List<string> plstQueries)
        {
            if (plstQueries == null)
            {
                PromptHelper.ShowPromptError("No query for the database type " + pSolutionHelper.AdxSolution.ComponentDatabase.Type);
                return false;
            }
            File.WriteAllText(pstrLocalFile, string.Join("\n", plstQueries) + "\n");
            string strResult = pSadFsq.PutFile(pstrRemoteFile, File.ReadAllText(pstrLocalFile));
            if (strResult != AdxServer.CST_RESPONSE_OK)
            {
                PromptHelper.ShowPromptError("Could not write " + pstrRemoteFile + ": " + strResult);
                return false;
            }
            return true;
        }

        // Writes the SQL text into a temporary file of the host, runs it, deletes it and returns what it prints.
        private static string RunSql(ISadFsq pSadFsq, SolutionHelper pSolutionHelper, string pstrSql, string pstrValue)
        {
            string strFile = pSadFsq.AdxDirTmp + pSadFsq.PfSeparator + "sql_" + Guid.NewGuid().ToString("N") + ".sql";
            string strResult = pSadFsq.PutFile(strFile, pstrSql);
            if (strResult != AdxServer.CST_RESPONSE_OK)
            {
                PromptHelper.ShowPromptError("Could not write " + strFile + ": " + strResult);
                return null;
            }
            string strOut = RunSqlFile(pSadFsq, pSolutionHelper, strFile, pstrValue);
            pSadFsq.DelFile(strFile);
            return strOut;
        }

        // Runs an SQL file of the host with the database's tool; pstrValue (may be null) is &1 for sqlplus, $(FOLDER) for sqlcmd.
        private static string RunSqlFile(ISadFsq pSadFsq, SolutionHelper pSolutionHelper, string pstrFile, string pstrValue)
        {
            string strCmd;
            switch (pSolutionHelper.AdxSolution.ComponentDatabase.Type)
            {
                case "ORACLE":
                    strCmd = "sqlplus -S -L " + pSolutionHelper.GetOracleSystemLogin() + "/\"" + pSolutionHelper.GetOracleSystemPwd() + "\"@"
                        + pSolutionHelper.AdxSolution.ComponentDatabase.ServerName + " @\"" + pstrFile + "\""
                        + (pstrValue != null ? " \"" + pstrValue + "\"" : string.Empty);
                    break;
                case "SQLSERVER":
                case "AZUREPOOL":
                    strCmd = "\"" + pSolutionHelper.GetSqlCmdPath() + "\" -b -h -1 -W -S " + pSolutionHelper.GetSqlInstanceString()
                        + " -U " + pSolutionHelper.GetSqlServerLogin() + " -P \"" + pSolutionHelper.GetSqlServerPassword() + "\" -d "
                        + pSolutionHelper.AdxSolution.ComponentDatabase.GetStringValue("database.lornetro.sqlbase") + " -i \"" + pstrFile + "\""
                        + (pstrValue != null ? " -v FOLDER=\"" + pstrValue + "\"" : string.Empty);
                    break;
                default:
                    PromptHelper.ShowPromptError("No SQL tool for the database type " + pSolutionHelper.AdxSolution.ComponentDatabase.Type);
                    return null;
            }
            string strResult = pSadFsq.RunCmd(strCmd, out string strOut, out string strErr);
            if (strResult != AdxServer.CST_RESPONSE_OK || !string.IsNullOrEmpty(strErr))
            {
                PromptHelper.ShowPromptError(strResult + " " + strErr);
            }
            return strOut;
        }

        private static string QuoteOracle(string pstrName)
        {
            return "\"" + (pstrName ?? string.Empty).Replace("\"", string.Empty) + "\"";
        }
    }
}
