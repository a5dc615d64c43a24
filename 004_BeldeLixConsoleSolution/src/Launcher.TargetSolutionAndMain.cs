/*
 * Loads the solution that the console will act on, either from an XML file (/target) or from a
 * semicolon-separated key=value string (/solutioninfo), and checks its name, hosts and paths.
 * LoadTargetSolution builds a CAdxSolution, fills in missing server names from SolutionMainHost,
 * and stores the result in AdxSolTargetSolution. LoadSolutionFromHost then uses SolutionName,
 * SolutionMainHost and AdxSolTargetSolution to connect to an admin server, confirm the solution
 * exists there with the same config path, register it in the console's solution list, and rebuild
 * it from the remote solution.xml. Its new-solution branch calls ToXmlDef on AdxSolTargetSolution,
 * so that property must already be set. Main installs a Ctrl+C handler and an assembly resolver
 * for a "modules" folder, runs LauncherMain, and runs optional follow-up actions only when the
 * exit code is zero.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.IO;
using System.Threading;
using System.Xml;

using log4net;
using log4net.Config;
using BeldeLix.Console;
using BeldeLix.Console.AdxComponents;
using BeldeLix.Console.Comm;
using BeldeLix.Console.Comm.Client;
using BeldeLix.Console.Launcher;
using BeldeLix.Console.Modules;
using BeldeLix.Console.ModulesCommons;
using BeldeLix.Console.Resources;
using BeldeLix.Console.Resources.Configuration;
using BeldeLix.Console.Solution;
using BeldeLix.Console.Traces;

namespace BeldeLix.Console.Solution
{
  /// <summary>
  ///    This is the main class of the administration console.
  /// </summary>
  public partial class Launcher : CLauncherBase
  {         
	
	#region CommandLine Parameters
	
	/// <summary>Target solution Xml file</summary>
	[CommandLineSwitch("target", "Set target solution with Xml File")]
	[CommandLineAlias("T")]
	public string TargetSolution
	{
		// Path of the solution XML file. It is passed through FormatArguments before loading, and
		// it takes precedence over SolutionInfo when both are given.
		get; set;
	}
	
	/// <summary>Target solution info</summary>
	[CommandLineSwitch("solutioninfo", "Set target solution")]
	[CommandLineAlias("I")]
	public string SolutionInfo
	{
		// Semicolon-separated string such as name=S1;configpath=/p;servername=h1;label=L. Keys are
		// matched without regard to case, and unknown keys are ignored.
		get; set;
	}
   #endregion

  
  	/// <summary>Get solution from host</summary>
  	/// <returns>Solution loaded from host</returns>
	public IAdxSolution LoadSolutionFromHost()
	{
		// Check solution name
		
		// CHECK 1/2 SolutionName
	    if (_solutionCTRL.NullOrValue(SolutionName) == null)
     	{
        	// Without a name, neither the local list nor the remote list can be searched, so null
        	// is returned after the exit call.
        	ExitWithMessage(69, "Solution name not provided !");
       		return null;
     	}
	    
		// Set by one of three branches: the existing local entry, a new solution built from the
		// target solution, or none (exit).
		IAdxSolution resolution = null;
		
		// CHECK 2/2 SolutionMainHost
		
		// Search existing solution in GetListSolutions
		if (_moduleSolution.CAdxSolutionList.Contains(SolutionName))
		{
			this.WriteInfoMessage("Solution '" + SolutionName + "' already exists in Console. ");
			// The stored entry is reused as is, unless the force-import option below replaces it.
			resolution = (IAdxSolution) this._moduleSolution.CAdxSolutionList[SolutionName];
			
			// XML > Check SolutionMainHost mismatch
			String serverHostName = null;
			// serverHostName stays null when no main host was given, which turns off both host
			// mismatch checks below.
			if (this.SolutionMainHost != null) {
				serverHostName = Server.GetFullHostName(this.SolutionMainHost, _cfgConfig);
			}
			
			String solutionHostName = Server.GetFullHostName(resolution.Server, _cfgConfig);
			// With several main runtimes, the requested host may differ from the stored server. If
			// a runtime on that host exists (matched by full or short name, last match wins), its
			// full name is used for the comparison. Example: stored server a, requested b,
			// runtimes on a and b gives solutionHostName = full b, so no warning.
			if (this.AdxSolTargetSolution?.ComponentRuntimeMains?.Count > 1 && serverHostName != null && !string.IsNullOrEmpty(serverHostName) && serverHostName != solutionHostName)
			{
				IAdxComponent foundComponent = 	this.AdxSolTargetSolution.ComponentRuntimeMains.FindLast(p => {return p.ServerName == serverHostName || p.ServerName == this.SolutionMainHost;});
				if (foundComponent != null) {
					solutionHostName = Server.GetFullHostName(foundComponent.ServerName, _cfgConfig);
				}
				
			}
			
			if (this.SolutionMainHost != null && serverHostName != solutionHostName)
			{
				// The force-import switch is read through a module parameter key and then
				// uppercased. Only YES, ON or TRUE enable it, and a missing value leaves it off.
				string params_optionforceimport = this._cfgConfig.GetModuleParameter(SolutionCST.CST_MODULE_SOLUTION_FORCEIMPORT_ENABLED_KEY);
				string configValueForceimport = this._cfgConfig.GetValue(params_optionforceimport) ?.ToUpper();
				if (configValueForceimport!= "YES"
					&& configValueForceimport!= "ON"
					&& configValueForceimport!= "TRUE") {
						// Force-import is off, so only a warning is shown and the existing local
						// entry is kept.
						PromptHelper.ShowPromptWarning("Warning: Solution hosts mismatch: " + serverHostName + " <> " + solutionHostName);
					}
				else {
					
					this.WriteInfoMessage("Solution "+ SolutionName + " already exists in Console !");
					this.WriteInfoMessage("Replacing existing one");
					// The replacement carries only the name, config and main host. Other fields
					// are filled from the remote host below.
					resolution = new CAdxSolution(SolutionName, this._cfgConfig){Server= this.SolutionMainHost};
				}
			}
		}
		else if (this.SolutionMainHost != null)
		{
			// A new entry is built from the target solution's XML definition, with the name and
			// server overridden by the command-line values.
			resolution = new CAdxSolution(base.AdxSolTargetSolution.ToXmlDef(), this._cfgConfig){Name=this.SolutionName, Server=this.SolutionMainHost};
			this.WriteInfoMessage("AdxSolution Name: " + resolution.Name + "  Server: " + resolution.Server + "  ConfigPath: " + resolution.ConfigPath + "  Label: " + resolution.Label);
		}
		else 
		{
			// With neither a local entry nor a main host, there is nothing to locate the solution
			// with.
			ExitWithMessage(69, "Solution main host not provided !");
       		return null;
     	}
		
		if (!string.IsNullOrEmpty(resolution?.ConfigPath))
		{
			if (!string.IsNullOrEmpty(base.AdxSolTargetSolution?.ConfigPath))
			{
				// Paths are compared ignoring trailing slashes or backslashes and case, so
				// "/sol/x/" equals "/SOL/x". The check only runs when both paths are non-empty.
				if (!resolution.ConfigPath.TrimEnd(new char[]{'/','\\'}).Equals(base.AdxSolTargetSolution.ConfigPath.TrimEnd(new char[]{'/','\\'}), StringComparison.CurrentCultureIgnoreCase))
				{
					this.ExitWithMessage(ExitCode.SolutionError, "Target Solution path mismatch: '" + resolution.ConfigPath + "' <> '" + base.AdxSolTargetSolution.ConfigPath + "'");
					return null;
				}
			}
		}
		
		
		// "Xeiko" mode: when the main host is not among AdxAccountServers, the first account
		// server acts as the admin proxy. When that list is empty, the main host itself is the
		// admin host.
		bool xeiko = false;
		String adxAdminHostName = this.SolutionMainHost;
		if (AdxAccountServers.Count > 0) {
			
			IServer xeikoServer = (IServer)AdxAccountServers[0];
			
			// Check if solution is in AdxAccountServers
			bool serverNameIsInTheAdxAccountServers = false;
			
			foreach (IServer xservers in this.AdxAccountServers) {
				// Hostnames are compared without regard to case. The loop keeps going after a
				// match, which does not change the result.
				if(xservers.GetHostName().Equals(this.SolutionMainHost, StringComparison.InvariantCultureIgnoreCase)) {
					serverNameIsInTheAdxAccountServers = true;
				}
			}
			
			// If SolutionMainHost is not found in the AdxServer list
			if (!serverNameIsInTheAdxAccountServers)
			{
				// Set admin proxy
				adxAdminHostName = xeikoServer.GetHostName();
				WriteInfoMessage("Xeiko mode activated. AdxAdminHostName: " + adxAdminHostName + "  SolutionMainHost: " + this.SolutionMainHost + " ");
				xeiko = true;
				
			} 
		}
		
		IServer adminServer = ServerProvider.GetServer(adxAdminHostName, _cfgConfig);
		this.WriteInfoMessage("Loading Solutions list from target host: " + adminServer.GetHostName() + ":" + adminServer.GetPort() +" ");

		// The using block disposes the admin client on every exit path, including the early
		// returns below.
		using (IAdxAdmin adxAdmin = ClientBuilder.NewAdxAdmin(adminServer, _cfgConfig))
		{
			
			// Check if the connection could be established
			string resultCode = "Nok";
			// At most three connection attempts are made, with a 60 s pause before the second and
			// third. A host that never answers therefore costs about two minutes before the exit.
			// tryCount is an instance field.
			this.tryCount = 3;
			while (resultCode != AdxServer.CST_RESPONSE_OK && this.tryCount > 0)
			{
				// The first attempt runs without waiting.
				if (this.tryCount != 3) {
					System.Threading.Thread.Sleep(60000);
					this.WriteInfoMessage("Waiting for connection on target host: " + adxAdminHostName + ":" + adminServer.GetPort());
				}
			
				resultCode = adxAdmin.Connect();
				this.tryCount--;
				
			}
			
			// After the loop, resultCode holds the result of the last attempt.
			if (resultCode != AdxServer.CST_RESPONSE_OK)
			{
				ExitWithMessage((int)ExitCodes.PROGRESS_FAIL, "5-Could not connect to host " + adminServer.GetHostName() + ":" + adminServer.GetPort() + ". ", resultCode);
				return null;
			}
			
			CAdxSolutionList adxSolutionsList;
			resultCode = adxAdmin.GetListSolutions(out adxSolutionsList);
			
			if (resultCode != AdxServer.CST_RESPONSE_OK)
			{
				ExitWithMessage((int)ExitCodes.PROGRESS_FAIL, ("Could not get solution list from host " + adminServer.GetHostName() + ":" + adminServer.GetPort() + " ! "), resultCode);
				return null;
			}
			
			// Check Solution name
			// XML > Check SolutionName mismatch
			if (!adxSolutionsList.Contains(resolution.Name))
			{
				ExitWithMessage(21, "Solution '"+resolution.Name+"' not found. Server: "+adminServer.GetHostName()+":"+adminServer.GetPort());
				return null;
			}
			CAdxSolution remoteResolution = (CAdxSolution)adxSolutionsList[resolution.Name];
			
			this.WriteInfoMessage("Solutions loaded from '" + adminServer.GetHostName() + ":" + adminServer.GetPort() + "'. Solution '"+resolution.Name+"' " + (remoteResolution == null ? " NOT FOUND" : " found") + " "  );

			// Check Path mismatch
			if (!resolution.ConfigPath.TrimEnd(new char[]{'/','\\'}).Equals(remoteResolution.ConfigPath.TrimEnd(new char[]{'/','\\'}), StringComparison.CurrentCultureIgnoreCase))
			{
				ExitWithMessage(ExitCode.SolutionError, "Solution path mismatch: " + resolution.ConfigPath + " <> " + remoteResolution.ConfigPath);
				return null;
			}
			
			// Descriptive fields come from the remote entry. The remote entry takes the local
			// server so that the patch after FromXml keeps the requested server.
			resolution.Comment = remoteResolution.Comment;
			resolution.Label = remoteResolution.Label;
			resolution.Type = remoteResolution.Type;
			resolution.Hostnames = remoteResolution.Hostnames;
			remoteResolution.Server = resolution.Server;
			
			if (xeiko) {
				// The proxy host is recorded on the solution only in xeiko mode.
				resolution.AdxAdminServer = adxAdminHostName;
			}
			
			// Confirm and get servers
			if (this._moduleSolution.GetSolutionList().Contains(resolution.Name)) {
				// Removing before adding keeps a single entry per name.
				this._moduleSolution.GetSolutionList().Remove(resolution.Name);
			}
			
			// The entry is added and saved before the remote file is fetched, so it stays
			// registered even if the download or parse below fails.
			this._moduleSolution.GetSolutionList().Add(resolution.Name, resolution);
			
			// Save solutions
			this._moduleSolution.SaveSolutions();
			
			
			// Load solution from remote host
			
			this.WriteInfoMessage("Loading solution on target host " + resolution.Server);
			
			// The remote path uses the admin host's separator, while the local temp path uses the
			// local separator and a random name.
			string remoteSolutionXmlFile = resolution.ConfigPath + adxAdmin.PfSeparator + "solution.xml";
			
			string localSolutionXmlFile = ResourceHelper.GetTempDirectory(_cfgConfig)
				+ Config.LocalPlatformSep
				+ ResourceHelper.getRandomTmpName() 
				+ ".xml";

			// The remote solution.xml is copied to the local temp file.
			resultCode = adxAdmin.AdxSadfsqCli.GetFile(remoteSolutionXmlFile, localSolutionXmlFile);
			
			if (resultCode != AdxServer.CST_RESPONSE_OK)
			{
				ExitWithMessage((int)ExitCodes.PROGRESS_FAIL, "Could not get solution from host " + resolution.Server, resultCode);
				return null;
			}
			
			XmlDocument xmlDocument = new XmlDocument();
			try
			{
				xmlDocument.Load(localSolutionXmlFile);
			}
			catch (Exception exception2)
			{
				// A malformed or unreadable download ends the load. The temp file is not deleted
				// on this path.
				ExitWithMessage((int)ExitCodes.PROGRESS_FAIL, "Could not load solution file !", exception2);
				return null;
			}
			
			// A failed cleanup is only traced and does not stop the load.
			try {
				// Clean file
				System.IO.File.Delete(localSolutionXmlFile);
			}
			catch (Exception exception3)
			{
				base._cfgConfig.MODULETRACE.Error(exception3);
			}
			
			// FromXml rebuilds the solution from the remote definition and can overwrite fields
			// set earlier, so comment, label and server are applied again afterwards.
			resolution = resolution.FromXml(xmlDocument);
			// Retro patch
			resolution.Comment = remoteResolution.Comment;
			resolution.Label = remoteResolution.Label;
			resolution.Server = remoteResolution.Server; // in case of edge feature has been used so that adxadmin process can be launched from a different host
			
		}
		
		// Null whenever any check above failed.
		return resolution;
	}
	
	/// <summary>
	/// Load solution info
	/// </summary>
	protected virtual void LoadTargetSolution(){
		
		
		// Starts with an empty solution. The /target file wins over /solutioninfo, and the XML
		// string is only parsed when no file is given.
		CAdxSolution solutionResolution = new CAdxSolution(this._cfgConfig);
		String serverHostName;
		String solutionHostName;
		
		if (!string.IsNullOrEmpty(this.TargetSolution ) ) {
			
			// Set target solution from solution file
			this.WriteInfoMessage("Loading target Solution : " + this.FormatArguments(this.TargetSolution));
			XmlDocument xmlDocument = new XmlDocument();
			try
			{
				xmlDocument.Load(this.FormatArguments(this.TargetSolution));
				// FromXml replaces the empty instance with the parsed one.
				solutionResolution = (CAdxSolution)solutionResolution.FromXml(xmlDocument);
				
				// See solution content
				if (log.IsDebugEnabled) {
					// Only at debug level, the whole XML content is logged.
					log.Debug(this.FormatArguments(this.TargetSolution) + " contents: " + xmlDocument.OuterXml);
				}
			}
			catch (Exception exception2)
			{
				// Covers both a missing or invalid file and a failed conversion.
				ExitWithMessage((int)ExitCodes.PROGRESS_FAIL, "Target solution loading failed !", exception2);
				return;
			}
			
			
		} else if (!string.IsNullOrEmpty(this.SolutionInfo)) {
			// Set target solution from Xml string
			
			string solutionInfo = this.FormatArguments(this.SolutionInfo);
			
			
			this.WriteInfoMessage("Loading SolutionInfo : " + solutionInfo);
			
			// {name=<solution>;configpath=<path>;servername=<host>}
			string[] tokens	= solutionInfo?.Trim().Split(new char[] {';'});
			if(tokens != null) {
				foreach (string token in tokens) {
					if(token.Trim().StartsWith("name=", true,null)) {
						solutionResolution.Name = token.Trim().Substring(5);
					}
					else if(token.Trim().StartsWith("configpath=", true,null)) {
						solutionResolution.ConfigPath = token.Trim().Substring(11);
					}
					else if(token.Trim().StartsWith("servername=", true,null)) {
						solutionResolution.Server = token.Trim().Substring(11);
					}
					
					else if(token.Trim().StartsWith("label=", true,null)) {
						solutionResolution.Label = token.Trim().Substring(6);
					}
				}
			}
			
			
			this.WriteInfoMessage("SolutionInfo loaded: Name="+solutionResolution.Name+"  ConfigPath="+solutionResolution.ConfigPath+"  Server="+solutionResolution.Server+"  Label="+solutionResolution.Label);
		}
		
		// At least one of the two switches is required.
		if ( string.IsNullOrEmpty(this.TargetSolution) && string.IsNullOrEmpty(this.SolutionInfo)) {
			this.ExitWithMessage((int)ExitCodes.INVALID_SOLUTION_FILE, "You need to specify a parameter /solutioninfo:[name=solutionname;configpath=/path/solution/folders;servername=hosts] OR /target:[Xml file]");
			return;
		}
		
		// Guards against FromXml returning null.
		if (solutionResolution == null) {
			this.ExitWithMessage((int)ExitCodes.INVALID_SOLUTION_FILE, "Target solution loading failed !");
			return;
		}
		
		// Once Solution is loaded
		base.AdxSolTargetSolution = solutionResolution;
		
		// CHECK 1/5 SolutionName
		if (this._solutionCTRL.NullOrValue(this.SolutionName) == null) {
			
			// Set SolutionName from solution
			if (_solutionCTRL.NullOrValue(solutionResolution.Name) != null) {
				// A name given on the command line takes precedence. The file's name only fills in
				// a missing one.
				this.SolutionName = solutionResolution.Name;
			}
			// Exit if not set
			else {
				this.ExitWithMessage(69, "Solution name not provided !");
				return;
			}
		}
		
		// Check solution name format
		
		// CHECK 2/5 SolutionName mismatch
		if (!string.IsNullOrEmpty(solutionResolution.Name) && SolutionName.Trim() != solutionResolution.Name.Trim()) {
			// When both names exist, they must match after trimming.
			this.ExitWithMessage(ExitCode.SolutionError, "Solution name mismatch: " + this.SolutionName.Trim() + " <> " + solutionResolution.Name.Trim());
			return;
		}
		// The command-line name is what gets stored.
		base.AdxSolTargetSolution.Name = this.SolutionName;
		
		this.WriteInfoMessage("Checking solution name format");
		// The name format rules are applied by _solutionCTRL.CheckSolutionName.
		if (!_solutionCTRL.CheckSolutionName(this.SolutionName, this._cfgConfig)) {
			this.ExitWithMessage(ExitCode.SolutionError, "Solution name check failed !");
			return;
		}
		
		
		// CHECK 3/5 SolutionMainHost
		if (SolutionMainHost == null) {
			
			// Check 3 only verifies that some host source exists (application component, main
			// runtime or Server). The empty branches mean "found".
			if (solutionResolution != null
			    && solutionResolution.ComponentApplication != null
			    && _solutionCTRL.NullOrValue(solutionResolution.ComponentApplication.ServerName) != null
			   ) {
			}
			else if (solutionResolution != null
			    && solutionResolution.ComponentRuntimeMain != null
			    && _solutionCTRL.NullOrValue(solutionResolution.ComponentRuntimeMain.ServerName) != null
			   ) {
			}
			else if (_solutionCTRL.NullOrValue(solutionResolution.Server) != null) {
			}
			else {
				this.ExitWithMessage(69, "Solution main host not provided !");
				return;
			}
			
		}
		
		// Set SolutionMainHost from solution	
		if (SolutionMainHost == null) {

			// Later assignments overwrite earlier ones, so the precedence is main runtime, then
			// application, then Server. Example: Server=a, application=b, runtime=c gives
			// SolutionMainHost=c.
			if (_solutionCTRL.NullOrValue(solutionResolution.Server) != null) {
				SolutionMainHost = solutionResolution.Server;
			}
			
			if (solutionResolution!= null
			    && solutionResolution.ComponentApplication != null
			    && _solutionCTRL.NullOrValue(solutionResolution.ComponentApplication.ServerName) != null
			   ) {
				SolutionMainHost = solutionResolution.ComponentApplication.ServerName;
			}
			
			if (solutionResolution != null
			    && solutionResolution.ComponentRuntimeMain != null
			    && _solutionCTRL.NullOrValue(solutionResolution.ComponentRuntimeMain.ServerName) != null
			   ) {
				SolutionMainHost = solutionResolution.ComponentRuntimeMain.ServerName;
			}
		}
		else {
			
			// An explicit main host overrides the solution server and both main components.
			solutionResolution.Server = this.SolutionMainHost;
			
			if (solutionResolution!= null
			    && solutionResolution.ComponentApplication != null
			   ) {
				solutionResolution.ComponentApplication.ServerName = this.SolutionMainHost;
			}
			
			if (solutionResolution != null
			    && solutionResolution.ComponentRuntimeMain != null
			   ) { 
				solutionResolution.ComponentRuntimeMain.ServerName = this.SolutionMainHost;
			}
		}
		
		
		// Force all servername to SolutionMainHost when not set
		
		if (solutionResolution!= null && solutionResolution.Server == null) {
			// Any remaining unset server names default to the main host, so the comparisons below
			// have values.
			solutionResolution.Server = this.SolutionMainHost;
		}
		
		if (solutionResolution!= null
	    && solutionResolution.ComponentApplication != null
	    && solutionResolution.ComponentApplication.ServerName == null
	   ) {
			solutionResolution.ComponentApplication.ServerName = this.SolutionMainHost;
		}
		
		if (solutionResolution != null
	    && solutionResolution.ComponentRuntimeMain != null
	    && solutionResolution.ComponentRuntimeMain.ServerName == null
	   ) { 
			solutionResolution.ComponentRuntimeMain.ServerName = this.SolutionMainHost;
		}
		
		// Check solution hosts hostnames
		serverHostName = Server.GetFullHostName(SolutionMainHost, this._cfgConfig);
		// Both names are expanded to full hostnames before comparing.
		solutionHostName = Server.GetFullHostName(solutionResolution.Server, this._cfgConfig);
		
		if (solutionResolution?.ComponentRuntimeMains?.Count > 1)
		{
			// With several main runtimes, the main host only needs to match one of them, compared
			// case-insensitively on full names. Otherwise the solution server must equal the main
			// host.
			if (solutionResolution.ComponentRuntimeMains.Find(p => {return p.ServerName != null && string.Equals(Server.GetFullHostName(p.ServerName, this._cfgConfig), serverHostName, StringComparison.CurrentCultureIgnoreCase);}) == null) {
				this.ExitWithMessage(ExitCode.SolutionError, "Solution hosts mismatch: Solution doesn't contain hostname " + serverHostName);
				return;
			}
			
		}
		else if (!solutionHostName.Equals(serverHostName, StringComparison.CurrentCultureIgnoreCase))
		{
			this.ExitWithMessage(ExitCode.SolutionError, "Solution hosts mismatch: " + solutionHostName + " <> " + serverHostName);
			return;
		}
		
		// Check main application hostname
		if (solutionResolution?.ComponentApplication != null
	    && Server.GetFullHostName(solutionResolution.ComponentApplication.ServerName, _cfgConfig) != serverHostName
	   )
		{
			// The application component's full hostname must equal the main host's full hostname.
			this.ExitWithMessage(ExitCode.SolutionError, "Solution hosts mismatch " + solutionResolution.ComponentApplication.ServerName + " !");
			return;
		}
		
		
		// Check main runtime hostname
		if (solutionResolution?.ComponentRuntimeMain != null
	    && ! string.IsNullOrEmpty(solutionResolution.ComponentRuntimeMain.ServerName)
	    && Server.GetFullHostName(solutionResolution.ComponentRuntimeMain.ServerName, _cfgConfig) != serverHostName
	   )
		{
			// This check is skipped when the runtime has no server name.
			this.ExitWithMessage(ExitCode.SolutionError, "Solution hosts mismatch: " + solutionResolution.ComponentRuntimeMain?.ServerName + " !");
			return;
		}
		
		// CHECK 4/5 SolutionDatabaseHost
		
		// Check database hostname
		if (SolutionDatabaseHost != null
	    		&& solutionResolution?.ComponentDatabase != null) {
			// A database host given on the command line overrides the one from the solution.
			solutionResolution.ComponentDatabase.ServerName = SolutionDatabaseHost;
		}
		
		if (solutionResolution?.ComponentDatabase != null) {
			// A database component, when present, must end up with a host.
			if (solutionResolution.ComponentDatabase?.ServerName == null)
			{
				this.ExitWithMessage(69, "Database host not provided !");
				return;
			}	
		}
	}
	 
    /// <summary>Cancel handler</summary>
    protected static void CancelHandler(object sender, ConsoleCancelEventArgs args)
    {	
      // Handle the cancel
      PromptHelper.ShowPromptInfo("\nThe process has been interrupted.");
      // Defaults to N, so pressing Enter resumes.
      string value = PromptHelper.EnterValue("Do you want to exit (Y/N) ?", "N");
      
      // ctrl+c break / ctrl+z stop hanging situations.  
      cancelPushed = cancelPushed + 1;
      // cancelPushed is a static counter incremented on every Ctrl+C. The third press exits
      // whatever the answer, for example N, N, then a third press.
      if (cancelPushed > 2 || (!string.IsNullOrEmpty(value) && value.Equals("y", StringComparison.InvariantCultureIgnoreCase) ))
      {
      	args.Cancel = false;
      	
      	PromptHelper.ShowPromptInfo("Exit");
      	
      	// The process ends here with code -1.
      	System.Environment.Exit(-1);
      	return;
      }
      // Cancel the cancel
      args.Cancel = true;
      // Setting Cancel to true keeps the process running after the interrupt.
      PromptHelper.ShowPromptInfo("The process will resume... (" + value + ") \n");
    }

    /// <summary>Main</summary>
    public static void Main(string[] args)
    {
	  if(log.IsDebugEnabled) { log.Debug(System.Reflection.MethodBase.GetCurrentMethod().Name + ": " + "[args=\"" + args + "\"]" ); }
		
	  // Ctrl+C handler
      System.Console.CancelKeyPress += new ConsoleCancelEventHandler(CancelHandler);
	
      String exitMessage = "Program finished. ";
      Launcher launcher = null;
      try
      {
      	
      	// The resolver is registered before the Launcher is created, so module assemblies it needs
      	// can be found.
      	AppDomain.CurrentDomain.AssemblyResolve += MyResolveEventHandler;
      	Thread.GetDomain().AssemblyResolve += MyResolveEventHandler;
      	
   		launcher = new Launcher();
        // The LauncherMain result becomes the process exit code.
        Environment.ExitCode = launcher.LauncherMain(args);
        
        // Follow-up actions run only on success and in a fixed order: database status check,
        // application status reset, then reconfiguration.
        if (Environment.ExitCode == 0) {
        	
        	if(launcher._checkDatabaseStatusFlag) {launcher.CheckDatabaseStatus();}
        	
        	if(launcher._resetApplicationStatusFlag) {launcher.ResetApplicationStatus();}
        	
        	if(launcher._reconfigureApplicationFlag) {launcher.ReconfigureApplication();}
        	
        }
        
      }
      catch (Exception e)
      {
        // Any exception is written in the error color with its stack trace, and the exit code
        // becomes 1.
        System.Console.ForegroundColor = Traces.Trace.ForegroundColorError;
        System.Console.Error.WriteLine(e.Message);
        System.Console.Error.WriteLine(e.StackTrace);

        exitMessage = e.Message;

        System.Console.ForegroundColor = Traces.Trace.ForegroundColorDefault;

        Environment.ExitCode = 1;
      }
      finally
      {
        
        // With no arguments, the help text is appended to the final message. launcher may be null
        // if the constructor threw.
        if (args == null || args.Length == 0)
        {
          exitMessage += launcher?.GetHelpMessage();
        }
        
        // In quiet mode, the final Config.Exit call with the exit summary is skipped.
        if (!Config.QUIET)
        {
          Config.Exit(Environment.ExitCode, exitMessage + Config.LocalPlatformBr + string.Format(" Exit code = {0} - {1}", Environment.ExitCode, (Environment.ExitCode == 0)?"SUCCESS":"ERROR"));
        }
      }
    }
    
    
    /// <summary>
    /// Manage Assembly loading
    /// </summary>
    public static Assembly MyResolveEventHandler(Object sender, ResolveEventArgs args)
    {
    if(log.IsInfoEnabled) { log.Info(System.Reflection.MethodBase.GetCurrentMethod().Name); }
    	
    		string appPath = AppDomain.CurrentDomain.BaseDirectory;
		    
		    Assembly MyAssembly=null;
		    
		    string[] parts = args.Name.Split(new char[]{','});
		    
		    string path =Path.Combine(appPath, "modules", parts[0]+".dll");
		    
		    if(File.Exists(path))
		    {
		        
		        try
		        {
		            // A load failure is logged and null is returned.
		            MyAssembly =Assembly.LoadFrom(path);
		        }
		        catch(Exception e)
		        {
		            log.Fatal(e.Message, e);
		            if(Config.GDEBUG)
		                log.Error(e.StackTrace);
		        }
		        
		    }
		    
		    // Null when the file is absent, which leaves resolution to other handlers or the
		    // runtime.
		    return MyAssembly;
    }
	}
}
