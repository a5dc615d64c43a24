/*
 * Holds the shared settings a configurator works with: runtime port, name, host, type and
 * directory, administration nodes, database and public HTTP settings, a status string, and XML
 * documents of runtime and application components. Derived classes fill these properties, and only
 * derived classes can assign Cfg because its setter is protected. The runtime temporary directory
 * is the only value with logic: it is cached in a field and derived from X3RuntimeDir on first
 * read unless it was set explicitly. Static helpers classify status strings by their prefix.
 */
using System;
using System.Security.Cryptography;
using System.Xml;
using BeldeLix.Console.AdxComponents;
using BeldeLix.Console.Comm;
using BeldeLix.Console.Comm.Client;
using BeldeLix.Console.ModulesCommons;
using BeldeLix.Console.Resources.Configuration;


namespace BeldeLix.Console.Solution.Configurators
{
    public abstract class ConfiguratorHelper
    {
	 
	
	#region Variables globales
	protected ConfiguratorHelper() 
	{
	}

	    #region Variable globale PortListener
	    public string X3RuntimePort { get; set; }
	    #endregion
	    
	    #region Variable globale RuntimNom
	    public string X3RuntimeName { get; set; }
	    #endregion
	    
	    #region Variable globale RuntimeHostname
	    public string X3RuntimeHostname { get; set; }
	    #endregion
	    
	    #region Variable globale RuntimeType
	    public string X3RuntimeType { get; set; }
	    #endregion
	    
	    #region Variable globale RuntimeDirectory
	    public string X3RuntimeDir { get; set; }
	    #endregion
	    
	    #region Variable globale RuntimeTmpDir
	    /// <summary>
	    /// Cached result that stays null until a non-blank explicit directory or a non-empty
	    /// runtime directory is supplied.
	    /// </summary>
	    private string _runtimeTmpDir;
	    /// <summary>
	    /// Derives the path when it is read. With X3RuntimeDir "/opt/x3" and pfSep "/" it returns
	    /// "/opt/x3/tmp". If X3RuntimeDir is empty, the field stays null, so the derivation is
	    /// retried on every call and null is returned.
	    /// </summary>
	    public string GetX3RuntimeTmpDir(string pfSep)
	    {
		if (string.IsNullOrEmpty(_runtimeTmpDir))
		    SetX3RuntimeTmpDir(X3RuntimeDir, pfSep,null);
		return _runtimeTmpDir;
	    }
	    public void SetX3RuntimeTmpDir(string X3RuntimeDirectory, string pfSep, string tmpDirectory)
	    {
		// An explicit directory wins only if it is not blank after trimming. It is stored
		// untrimmed, and a value of "   " falls through to the derived path.
		if (!string.IsNullOrEmpty(tmpDirectory?.Trim()))
		{
		    _runtimeTmpDir = tmpDirectory;
		    return;
		}

		// When both inputs are blank, the earlier value is kept rather than cleared.
		if (!string.IsNullOrEmpty(X3RuntimeDirectory)) _runtimeTmpDir = X3RuntimeDirectory + pfSep + "tmp";

	    }
	    #endregion

	    #region Variable globale Administration de la solution
	    public IAdxAdmin AdxAdmSolution { get; set; }
	    #endregion
	    
	    #region Variable globale Administration de X3
	    public IAdxAdmin AdxAdmAdxInstall { get; set; }
	    #endregion
	    
	    #region Variable globale Administration de la Base de donnees
	    public IAdxAdmin AdxAdmAdxDatabase { get; set; }
	    #endregion
	    
	    #region Variable globale DatabasePort
	    public string OraPort { get; set; } 
	    #endregion
	    
	    #region Variable globale DatabaseSid
	    public string OraSid { get; set; } 
	    #endregion
	    
	    #region Variable globale DatabaseMoteur
	    public string DbPlatform { get; set; } 
	    #endregion
	    
	    #region Variable globale DatabaseDir
	    public string DbDir { get; set; } 
	    #endregion
	    
	    #region Variable globale HostHttp
	    public string HttpHostPublic { get; set; } 
	    #endregion
	    
	    #region Variable globale PortHttp
	    public string HttpPortPublic { get; set; } 
	    #endregion
	    
	    #region Variable globale Status
	    
	    public string Status { get; set; }

	    /// <summary>
	    /// All three checks return false for null and ignore case, so "wng_disk" counts as a
	    /// warning.
	    /// </summary>
	    protected static bool IsStatusWarning(string wResu)
	    {
		return wResu != null && (Strings.UCase(Strings.Left(wResu, 4)) == "WNG_");
	    }

	    protected static bool IsStatusNOTOK(string wResu)
	    {
		return wResu != null && wResu.ToUpper().StartsWith("ERR_");
	    }

	    /// <summary>
	    /// Warnings count as success here, so "WNG_X" passes, while "OKAY" fails because plain OK
	    /// must match exactly.
	    /// </summary>
	    protected static bool IsStatusOK(string wResu)
	    {
		return wResu != null && (wResu.ToUpper() == "OK" || wResu.ToUpper().StartsWith("WNG_"));
	    }
	    #endregion

	    #region SolutionName
	    public string SolutionName { get; set; }
	    #endregion

	    #region SqlBase
	    public string SqlBase { get; set; }
	    #endregion
	    
	    #region DbType
	    public string DbType { get; set; }
	    #endregion
	    
	    #region Variable globale ModuleController
	    public ModuleCtrl Ctrl { get; set; }
	    #endregion

	    #region Variable globale AdxSolution
	    public IAdxSolution AdxSolution { get; set; }
	    #endregion

	    #region Nom du dossier ou on trouve l'installation de X3
	    public string ParentFldNameMain { get; set; }
	    #endregion

	    #region version du runtime a installer
	    public string RuntimeVersion { get; set; }
	    #endregion
	    
	    #region Database Home directory variable
	    public string DbHome { get; set; }
	    #endregion
	    
	    #region Drop Solution
	    public bool DropSolution { get; set; }
	    #endregion

	    /// <summary>
	    /// BN Tiers
	    /// </summary>
	    public bool BNTiers { get; set; }
	    
	    #region Composants du runtime
	    public XmlDocument XmlComposantRuntime { get; set; }
	    #endregion
	    
	    #region Composants Application
	    public XmlDocument XmlComposantApplication { get; set; }
	    #endregion


	    #region Getters/Setters
	    
	    /// <summary>
	    /// Config service for configurators
	    /// </summary>
	    public Config Cfg { get; protected set; }

	    #endregion
	    #endregion

	    /// <summary>
	    /// Code page 28591 is ISO-8859-1 (Latin-1), held as one static encoding shared by all
	    /// instances.
	    /// </summary>
	    public static readonly System.Text.Encoding Codage_8859_1 = System.Text.Encoding.GetEncoding(28591);
	    }
}
