/*
 * Reads, caches and writes configuration and metadata files on a remote print server through an
 * ISadFsq file-system client, and builds local script and XML files used to publish solutions.
 * Most remote paths are derived from the configpath element of a server-description XmlDocument.
 * Each remote read first looks in a shared in-process MemoryCache keyed by server name plus path,
 * then fetches the file and stores the parsed result for five minutes. Write methods serialize
 * objects to indented UTF-8 XML, upload them with PutFile and evict the matching key so the next
 * read refetches. GetAdxEditionServerConfigIni merges the XML server config with INI fallbacks
 * into one flat key/value map.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Caching;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Newtonsoft.Json;
using BeldeLix.Console.AdxComponents;
using BeldeLix.Console.Comm.Client;
using BeldeLix.Console.Resources.Configuration;

namespace BeldeLix.Console.Comm
{
  /// <summary>
  /// Helper for local files reading/writing
  /// Caches are used for performance
  /// </summary>
  public static class ConfigReadWriteHelper
  {
    /// <summary>
    /// Report software version
    /// </summary>
    /// <param name="pReportComponent"></param>
    /// <param name="versionResult" >Report software version</param>
    /// <param name="sadFsqClient">sad file system query client</param>
    /// <returns>true if file found</returns>
    public static bool GetReportVersion(IAdxComponent pReportComponent, out string versionResult,
      ISadFsq sadFsqClient)
    {
      // The server name comes from the component's report settings and also serves as the host
      // part of the cache key, so versions are cached per report server. ServerProvider resolves
      // it before the cache lookup, so that call runs even on a cache hit.
      var remote = pReportComponent.GetStringValue("component.report.servername");
      var sServer = ServerProvider.GetServer(remote, sadFsqClient.ConfigContext);
      // The key is remote + "printServerVersion". A cached non-empty string returns true at once,
      // without running the remote command.
      versionResult = _cache.Get(GetCacheKey("printServerVersion", remote)) as string;
      if ((string.IsNullOrEmpty(versionResult) == false)) return true;
      // A second client is opened against the resolved report server so that the command runs on
      // that machine. The using block disposes it on every exit path, including the early failure
      // return.
      using (ISadFsq sadLocalFsqClientSad = ClientBuilder.NewSadfsq(sServer, sadFsqClient.ConfigContext))
      {
        // Example: with report path "D:\Print" and separator "\" the command line is
        // "D:\Print\adxsrvimp /v".
        var commandLine = pReportComponent.GetStringValue("component.report.path") +
                          sadLocalFsqClientSad.PfSeparator + "adxsrvimp /v";
        string messageResult;
        string messageErrorResult;
        // Failure is either a non-OK response code or any non-whitespace text on the error stream.
        // In both cases the out value is set to null and nothing is cached, so the next call runs
        // the command again.
        if ((sadLocalFsqClientSad.RunCmd(commandLine, out messageResult, out messageErrorResult) !=
             AdxServer.CST_RESPONSE_OK) || (messageErrorResult.Trim() != ""))
        {
          versionResult = null;
          return false;
        }
        // Split() with no arguments splits on whitespace, and the first token is taken as the
        // version. Example: the output "2.4.1 build 300" gives "2.4.1". Output that begins with
        // whitespace would give an empty first token.
        string[] versionTab = messageResult.Split();
        versionResult = versionTab[0];
        // The version is cached with an absolute five-minute expiry. After that, the command runs
        // again on the next call.
        _cache.Add(GetCacheKey("printServerVersion", remote), versionResult, new CacheItemPolicy
        {
          AbsoluteExpiration =
            DateTimeOffset.UtcNow.AddMinutes(MinutesAferExpiration)
        });
      }
      return true;
    }

    /// <summary>
    /// Converts the XML text to JSON through JSonHelper and lets Newtonsoft.Json map it onto the
    /// repository model. The second argument is null here, whereas the solutions and config readers
    /// pass a list of element names.
    /// </summary>
    public static XRepositoryXml.RootObject ReadXRepository(string xmlContent)
    {
      return JsonConvert.DeserializeObject<XRepositoryXml.RootObject>(JSonHelper.XmlToJSON(xmlContent, null));
    }

    /// <summary>
    /// Gets XRepositoryXml from client.
    /// </summary>
    /// <param name="xmlServer"></param>
    /// <param name="sadFsqClient"></param>
    /// <param name="useCache">if true then the cache is used</param>
    /// <returns></returns>
    /// <exception cref="Exception"></exception>
    public static XRepositoryXml.RootObject ReadXRepository(XmlDocument xmlServer, ISadFsq sadFsqClient,
      bool useCache)
    {
      const string RESTEMPFILENAME = "xrepository.xml";
      // The file lives under configpath\tools\ADXADMIN. If the configpath element is missing,
      // SelectSingleNode returns null and the InnerText access throws.
      var resourceFilename = xmlServer.DocumentElement.SelectSingleNode("./configpath").InnerText +
                             @"\tools\ADXADMIN\" + RESTEMPFILENAME;
      // GetServerName returns null when there is no servername element, and the key is then the
      // path alone.
      var cachingKey = GetCacheKey(resourceFilename, GetServerName(xmlServer));
      var xrepository = _cache.Get(cachingKey) as XRepositoryXml.RootObject;
      // When useCache is false, the cached value is still looked up but not returned, and the file
      // is fetched again.
      if (useCache && xrepository != null) return xrepository;

      string status;
      byte[] imageReturnedByte;
      // GetFile reports its outcome as a status string, and only the exact text "OK" counts as
      // success.
      status = sadFsqClient.GetFile(resourceFilename, out imageReturnedByte);
      if (status == "OK")
      {
        // The bytes are decoded as UTF-8 before the XML-to-JSON conversion. A null parse result is
        // returned to the caller but not cached.
        xrepository = ReadXRepository(Encoding.UTF8.GetString(imageReturnedByte));
        if ((xrepository != null))
          _cache.Add(cachingKey, xrepository, new CacheItemPolicy
          {
            AbsoluteExpiration =
              DateTimeOffset.UtcNow.AddMinutes(
                MinutesAferExpiration)
          });
      }
      else
      {
        // Unlike the datatypes reader, a missing repository file is fatal: the status is logged
        // and an exception carrying a configuration hint is thrown.
        const string error_message = "ReadXRepository() - {0} doesn't exist. Result: {1}.";
        sadFsqClient.ConfigContext.MODULETRACE.Error(string.Format(error_message, resourceFilename, status));
        throw new Exception("Cannot read file " + resourceFilename + ", server " + GetServerName(xmlServer) +
                            ". Please check your configuration.");
      }


      return xrepository;
    }

    public static XRepositoryDatatypesXml.RootObject ReadXRepositoryDatatypes(XmlDocument xmlServer,
      ISadFsq sadFsqClient, bool useCache)
    {
      const string RESTEMPFILENAME = "xrepositorydatatypes.xml";
      var resourceFilename = xmlServer.DocumentElement.SelectSingleNode("./configpath").InnerText +
                             @"\tools\ADXADMIN\" + RESTEMPFILENAME;
      // The server name is read directly here rather than through GetServerName, so a missing
      // servername element throws instead of yielding null.
      var xxmlServerServername = xmlServer.DocumentElement.SelectSingleNode("./servername").InnerText;
      var cachingKey = GetCacheKey(resourceFilename, xxmlServerServername);
      var xrepositoryDatatypesXml = _cache.Get(cachingKey) as XRepositoryDatatypesXml.RootObject;
      if (useCache && xrepositoryDatatypesXml != null) return xrepositoryDatatypesXml;

      // The fetch and the parse both sit inside the try block. Any exception from either,
      // including a JSON mapping error, is logged and replaced by a generic exception that names
      // the file and server.
      try
      {
        string status;
        byte[] imageReturnedByte;
        status = sadFsqClient.GetFile(resourceFilename, out imageReturnedByte);
        if (status == "OK")
        {
          xrepositoryDatatypesXml = ReadXRepositoryDatatypes(Encoding.UTF8.GetString(imageReturnedByte));
          if ((xrepositoryDatatypesXml != null))
            _cache.Add(cachingKey, xrepositoryDatatypesXml, new CacheItemPolicy
            {
              AbsoluteExpiration =
                DateTimeOffset.UtcNow.AddMinutes(MinutesAferExpiration)
            });
        }
        else
        {
          // A non-OK status is only logged. The method then returns the value from the earlier
          // cache lookup, which is null unless useCache was false and an entry already existed.
          sadFsqClient.ConfigContext.MODULETRACE.Error($"{resourceFilename} doesn't exist. Result: {status}.");
        }
      }
      catch (Exception ex)
      {
        sadFsqClient.ConfigContext.MODULETRACE.Error($"ReadXRepositoryDatatypes() - Cannot read {resourceFilename} : {ex.Message}");
        throw new Exception("Cannot read file " + resourceFilename + ", server " + GetServerName(xmlServer) + ". Please check your configuration.");
      }

      return xrepositoryDatatypesXml;
    }

    /// <summary>
    /// Performs the same XML-to-JSON conversion as ReadXRepository(string), but into the datatypes
    /// model.
    /// </summary>
    private static XRepositoryDatatypesXml.RootObject ReadXRepositoryDatatypes(string xmlContent)
    {
      return JsonConvert.DeserializeObject<XRepositoryDatatypesXml.RootObject>(
        JSonHelper.XmlToJSON(xmlContent, null));
    }

    /// <summary>
    /// Moves the edition server INI file aside by appending .bak to its name. Returns true when the
    /// file is absent or the move succeeds, and false only when the move reports an error.
    /// </summary>
    private static bool RenameAdxEditionServerIfExist(XmlDocument xmlServer,
      ISadFsq sadFsqClient)
    {
      const string filename = "adxeditionserver_config.ini";
      var remotePath = xmlServer.DocumentElement.SelectSingleNode("./configpath").InnerText +
                       "\\TOOLS\\ADXADMIN\\" + filename;
      var xxmlServerServername = xmlServer.DocumentElement.SelectSingleNode("./servername").InnerText;
      //** verify if file exist
      var existFile = sadFsqClient.IsFileExist(remotePath);
      // IsFileExist also answers with a status string. Anything other than "OK" is treated as
      // absent, which counts as success.
      if (existFile == "OK")
      {
        // The rename runs as a shell move command on the remote host. Standard output is discarded
        // and only the error text is kept for the log.
        var operationResult = sadFsqClient.RunDosCmd("move \"" + remotePath + "\" \"" + remotePath + ".bak\"",
          out _, out var errorResult);
        if (operationResult == "OK")
        {
          // The cache entry for the INI path is evicted so that ReadEditionServerConfigInit cannot
          // keep returning values from the moved file.
          _cache.Remove(GetCacheKey(remotePath, xxmlServerServername));
          sadFsqClient.ConfigContext.MODULETRACE.Info("File " + remotePath + " renamed " + remotePath + ".bak");
        }
        else
        {
          sadFsqClient.ConfigContext.MODULETRACE.Error("Error while file " + remotePath + " renamed : " +
                                  operationResult + " " + errorResult);
          return false;
        }
      }
      return true;
    }


    /// <summary>
    /// Parses adxeditionserver_config.ini into a dictionary of key=value pairs. It uses the same
    /// configpath-based location and the same cache-key scheme as RenameAdxEditionServerIfExist.
    /// </summary>
    private static Dictionary<string, string> ReadEditionServerConfigInit(XmlDocument xmlServer,
      ISadFsq sadFsqClient, bool useCache)
    {
      var configIni = new Dictionary<string, string>();
      const string FILENAME = "adxeditionserver_config.ini";
      var remotePath = xmlServer.DocumentElement.SelectSingleNode("./configpath").InnerText +
                       "\\TOOLS\\ADXADMIN\\" + FILENAME;
      var xservernameInnerText = xmlServer.DocumentElement.SelectSingleNode("./servername").InnerText;
      var cachingKey = GetCacheKey(remotePath, xservernameInnerText);
      // The cache is consulted only when useCache is true. Otherwise the file is always fetched.
      if (useCache)
      {
        var configIniValues = _cache.Get(cachingKey) as Dictionary<string, string>;
        if ((configIniValues != null)) return configIniValues;
      }

      var status = sadFsqClient.GetFile(remotePath, out var imageReturnedByte);
      if (status == "OK")
      {
        // StringReader.ReadLine accepts \n, \r\n and \r line endings and returns null at the end
        // of the text, which ends the loop.
        var strReader = new StringReader(Encoding.UTF8.GetString(imageReturnedByte));
        while (true)
        {
          string strLine = strReader.ReadLine();
          if (strLine == null) break;
          // Only lines with exactly one '=' are kept, and keys and values are not trimmed.
          // Example: "all.host.localhost=srv01" adds the key "all.host.localhost" with the value
          // "srv01", while "a=b=c" or a blank line is skipped. A repeated key makes Dictionary.Add
          // throw ArgumentException.
          string[] strValues = strLine.Split('=');
          if (strValues.Length == 2) configIni.Add(strValues[0], strValues[1]);
        }
        // The dictionary is cached even when no line matched, so an empty result is served from
        // the cache until it expires.
        _cache.Add(cachingKey, configIni, new CacheItemPolicy
        {
          AbsoluteExpiration =
            DateTimeOffset.UtcNow.AddMinutes(MinutesAferExpiration)
        });
      }
      else
      {
        // On a failed fetch the error is logged and an empty, uncached dictionary is returned.
        // Callers' ContainsKey checks then all fall through to their defaults.
        sadFsqClient.ConfigContext.MODULETRACE.Error("ReadEditionServerConfigInit() - " + remotePath + " doesn't exist. Result: " + status + ".");
      }


      return configIni;
    }

    /// <summary>
    /// Remove adxeditionserversolutions file in the print server directory
    /// </summary>
    /// <param name="xmlServer"></param>
    /// <param name="sadFsqClient"></param>
    /// <returns></returns>
    public static bool RemoveServerSolutions(XmlDocument xmlServer, ISadFsq sadFsqClient)
    {
      // The path is configpath\Config\adxeditionserversolutions.xml, the same one that
      // ReadServerSolutions and the save methods use.
      var solutionConfigFilename = GetServerSolutionsConfigFilename(xmlServer);

      // A file that does not exist is not an error. The method returns true without touching the
      // cache.
      var status = sadFsqClient.IsFileExist(solutionConfigFilename);
      if (status == "OK")
      {
        status = sadFsqClient.DelFile(solutionConfigFilename);
        if (status != "OK")
        {
          sadFsqClient.ConfigContext.MODULETRACE.Error("Error while deleting " + solutionConfigFilename + " : " + status);
          return false;
        }
        // ResetCache discards every cached entry for every server, not just this file's key, so
        // all later reads go back to the remote host.
        ResetCache();

        sadFsqClient.ConfigContext.MODULETRACE.Debug($"{solutionConfigFilename} deleted");
      }
      return true;
    }
    /// <summary>
    /// Reads adxeditionserversolutions file in the print server directory
    /// </summary>
    /// <param name="xmlServer"></param>
    /// <param name="sadFsqClient"></param>
    /// <param name="useCache">if true then the cache is used</param> 
    /// <returns></returns>
    public static AdxEditionServerSolutionsXml.RootObject ReadServerSolutions(XmlDocument xmlServer, ISadFsq sadFsqClient, bool useCache)
    {
      AdxEditionServerSolutionsXml.RootObject solutions = null;
      var remotePath = GetServerSolutionsConfigFilename(xmlServer);
      if (useCache)
      {
        var configIniValues = _cache.Get(GetCacheKey(remotePath, GetServerName(xmlServer))) as AdxEditionServerSolutionsXml.RootObject;
        if ((configIniValues != null)) return configIniValues;
      }

      // A failed fetch is logged and returns null. A parse failure, in contrast, throws.
      var status = sadFsqClient.GetFile(remotePath, out var imageReturnedByte);
      if (status == "OK")
      {
        try
        {
          solutions = ReadAdxEditionServerSolutions(Encoding.UTF8.GetString(imageReturnedByte));
          if ((solutions != null))
            _cache.Add(GetCacheKey(remotePath, GetServerName(xmlServer)), solutions, new CacheItemPolicy
            {
              AbsoluteExpiration =
                DateTimeOffset.UtcNow.AddMinutes(MinutesAferExpiration)
            });
        }
        catch (Exception ex)
        {
          // The wrapper message adds a UTF-8 hint and the original message text. The original
          // exception is not attached as the inner exception.
          throw new Exception($"Cannot load XML file {remotePath}.\r\n Please check the content and the encoding. XML files must be encoded in UTF-8.\r\n{ex.Message}");
        }
      }
      else
      {
        sadFsqClient.ConfigContext.MODULETRACE.Error($"ReadServerSolutions() - {remotePath} doesn't exist. Result: {status}.");
      }
      return solutions;
    }
    private static AdxEditionServerSolutionsXml.RootObject ReadAdxEditionServerSolutions(string xmlContent)
    {
      // The element names "profile", "sol" and "app" are passed to the XML-to-JSON converter along
      // with the text.
      return JsonConvert.DeserializeObject<AdxEditionServerSolutionsXml.RootObject>(
        JSonHelper.XmlToJSON(xmlContent, new List<string> { "profile", "sol", "app" }));
    }

    /// <summary>
    /// Reads adxeditionserverconfig file in the print server config directory
    /// </summary>
    /// <param name="xmlServer"></param>
    /// <param name="sadFsqClient"></param>
    /// <param name="useCache">if true then the cache is used</param>
    /// <returns></returns>
    public static AdxEditionServerConfigXml.RootObject ReadServerConfig(XmlDocument xmlServer,
      ISadFsq sadFsqClient, bool useCache)
    {
      AdxEditionServerConfigXml.RootObject config = null;
      var remotePath = GetAdxEditionServerConfigFilename(xmlServer);
      if (useCache)
      {
        var configIniValues = _cache.Get(GetCacheKey(remotePath, GetServerName(xmlServer))) as AdxEditionServerConfigXml.RootObject;
        if ((configIniValues != null)) return configIniValues;
      }

      // Holds the parse error text. It stays empty when the only failure is the fetch status.
      var errorMessage = string.Empty;
      var status = sadFsqClient.GetFile(remotePath, out var imageReturnedByte);
      if (status == "OK")
      {
        var stringFromByteArray = Encoding.UTF8.GetString(imageReturnedByte);

        try
        {
          // A parse exception is not rethrown here. Instead, status becomes "ERROR" so that the
          // single check below logs and throws for fetch and parse failures alike.
          config = ReadAdxEditionServerConfig(stringFromByteArray);
        }
        catch (Exception ex)
        {
          status = "ERROR";
          errorMessage = ex.Message;
        }
        if ((config != null))
          _cache.Add(GetCacheKey(remotePath, GetServerName(xmlServer)), config, new CacheItemPolicy
          {
            AbsoluteExpiration =
              DateTimeOffset.UtcNow.AddMinutes(MinutesAferExpiration)
          });
      }

      // Example: if GetFile returns "NOTFOUND", the thrown message is "Error while reading config
      // file <path> : NOTFOUND  " followed by an empty error text.
      if (status != "OK")
      {
        var message = "Error while reading config file " + remotePath + " : " + status + "  " + errorMessage;
        sadFsqClient.ConfigContext.MODULETRACE.Error(message);
        throw new Exception(message);
      }
      return config;
    }

    /// <summary>
    /// ReadServerConfig and SaveServerConfig both use this path, so the cache key one writes is the
    /// key the other evicts.
    /// </summary>
    public static string GetAdxEditionServerConfigFilename(XmlDocument xmlServer)
    {
      const string FILENAME = "adxeditionserverconfig.xml";
      return xmlServer.DocumentElement.SelectSingleNode("./configpath").InnerText + @"\Config\" + FILENAME;
    }

    private static AdxEditionServerConfigXml.RootObject ReadAdxEditionServerConfig(string xmlContent)
    {
      return JsonConvert.DeserializeObject<AdxEditionServerConfigXml.RootObject>(
        JSonHelper.XmlToJSON(xmlContent, new List<string> { "config" }));
    }


    /// <summary>
    /// Gets FOLDERS.xml from client
    /// </summary>
    /// <param name="applicationPath"></param>
    /// <param name="serverName"></param>
    /// <param name="sadFsqClient"></param>
    /// <param name="useCache"></param>
    /// <returns></returns>
    public static XmlDocument ReadFoldersXml(string applicationPath, string serverName, ISadFsq sadFsqClient, bool useCache)
    {
      // PfSeparator is the remote platform's separator. Example: "/opt/app" becomes
      // "/opt/app/FOLDERS.xml" on a remote host that uses "/".
      var xmlFolderPath = applicationPath + sadFsqClient.PfSeparator + "FOLDERS.xml";
      XmlDocument document = null;
      if (useCache)
      {
        document = _cache.Get(GetCacheKey(xmlFolderPath, serverName)) as XmlDocument;
      }
      // A null document here covers both a cache miss and useCache being false.
      if ((document == null))
      {
        var status = sadFsqClient.GetFile(xmlFolderPath, out var byteResult);
        // A non-OK fetch returns null without logging or caching anything.
        if (status != AdxServer.CST_RESPONSE_OK)
          return null;

        // StreamReader honours a byte-order mark and otherwise reads UTF-8. LoadXml throws
        // XmlException on malformed content, and that exception reaches the caller before anything
        // is cached.
        using (var sr = new StreamReader(new MemoryStream(byteResult)))
        {
          document = new XmlDocument();
          var inputResult = sr.ReadToEnd();
          document.LoadXml(inputResult);
        }
        // The cached XmlDocument is the same instance handed to the caller. Any change the caller
        // makes to it is seen by later cached reads until expiry or eviction.
        _cache.Add(GetCacheKey(xmlFolderPath, serverName), document, new CacheItemPolicy
        {
          AbsoluteExpiration =
            DateTimeOffset.UtcNow.AddMinutes(MinutesAferExpiration)
        });
      }
      return document;
    }

    /// <summary>
    /// Gets solution.xml from client
    /// </summary>
    /// <param name="configPath"></param>
    /// <param name="serverName"></param>
    /// <param name="sadFsqClient"></param>
    /// <param name="useCache"></param>
    /// <returns></returns>
    public static XmlDocument ReadSolutionXml(string configPath, string serverName, ISadFsq sadFsqClient, bool useCache)
    {
      // The cache key built from this path must match the one SaveSolutionXml evicts after a
      // write.
      var xmlSolutionPath = configPath + sadFsqClient.PfSeparator + "solution.xml";
      XmlDocument document = null;
      if (useCache)
      {
        document = _cache.Get(GetCacheKey(xmlSolutionPath, serverName)) as XmlDocument;
      }
      if ((document == null))
      {
        var status = sadFsqClient.GetFile(xmlSolutionPath, out var byteResult);
        if (status != AdxServer.CST_RESPONSE_OK)
          return null;

        using (var sr = new StreamReader(new MemoryStream(byteResult)))
        {
          document = new XmlDocument();
          var inputResult = sr.ReadToEnd();
          document.LoadXml(inputResult);
        }
        _cache.Add(GetCacheKey(xmlSolutionPath, serverName), document, new CacheItemPolicy
        {
          AbsoluteExpiration =
            DateTimeOffset.UtcNow.AddMinutes(MinutesAferExpiration)
        });
      }
      return document;
    }

    /// <summary>
    /// Saves solution.xml to client
    /// </summary>
    /// <param name="xmlSolDocument"></param>
    /// <param name="solutionFilename"></param>
    /// <param name="serverName"></param>
    /// <param name="sadFsqClient"></param>
    /// <returns></returns>
    public static bool SaveSolutionXml(XmlDocument xmlSolDocument, string solutionFilename, string serverName, ISadFsq sadFsqClient)
    {
      // Produces the document text, including an XML declaration, for upload.
      var xmlSolution = GetStringFromXmlDoc(xmlSolDocument);
      if (xmlSolution == null)
      {
        sadFsqClient.ConfigContext.MODULETRACE.Error("Error when loading the " + solutionFilename + " file, server " + sadFsqClient.GetHostName());
        return false;
      }

      var status = sadFsqClient.PutFile(solutionFilename, xmlSolution);

      if (status != AdxServer.CST_RESPONSE_OK)
      {
        sadFsqClient.ConfigContext.MODULETRACE.Error("Error when updating the " + solutionFilename + " file, server " + sadFsqClient.GetHostName() + " " + Config.LocalPlatformBr + status);
        return false;
      }
      // The eviction uses solutionFilename as the path part of the key. It only clears what
      // ReadSolutionXml cached when the caller passes exactly the path string that method built
      // (configPath + separator + "solution.xml") together with the same server name.
      _cache.Remove(GetCacheKey(solutionFilename, serverName));

      return true;
    }

    /// <summary>
    /// Formats a document with two-space indentation and "\n" line endings, keeping the XML
    /// declaration.
    /// </summary>
    private static string GetFormattedXml(XmlDocument doc)
    {
      var sb = new StringBuilder();
      var settings = new XmlWriterSettings
      {
        Indent = true,
        IndentChars = "  ",
        NewLineChars = "\n",
        NewLineHandling = NewLineHandling.Replace,
        Encoding = Encoding.UTF8,
        OmitXmlDeclaration = false
      };
      using (var docWriter = XmlWriter.Create(sb, settings))
      {
        doc.Save(docWriter);
      }
      return sb.ToString();
    }

    /// <summary>
    /// Writes the document through an indented UTF-8 XmlTextWriter into memory, then reads the
    /// bytes back as a string.
    /// </summary>
    private static string GetStringFromXmlDoc(XmlDocument xmlSolutionDocument)
    {
      var stream = new MemoryStream();


      var xmlTextWriter = new XmlTextWriter(stream, Encoding.UTF8)
      {
        Formatting = System.Xml.Formatting.Indented
      };
      // WriteStartDocument emits the XML declaration ahead of the document content.
      xmlTextWriter.WriteStartDocument();


      xmlSolutionDocument.WriteContentTo(xmlTextWriter);
      // Flush pushes the writer's buffered output into the stream. Without it, the read below
      // could see an incomplete document.
      xmlTextWriter.Flush();
      string result;
      // Rewinds the stream so the reader starts at the first byte rather than where writing ended.
      stream.Seek(0, SeekOrigin.Begin);
      // StreamReader detects and strips the UTF-8 byte-order mark that Encoding.UTF8 writes, so
      // the returned string starts with the declaration. Disposing the reader also closes the
      // underlying stream.
      using (var sr = new StreamReader(stream))
      {
        var inputResult = sr.ReadToEnd();
        result = inputResult;
      }
      xmlTextWriter.Close();
      return result;
    }

    /// <summary>
    /// Resets the cache.
    /// </summary>
    public static void ResetCache()
    {
      // Swaps in a new named MemoryCache. Entries in the previous instance are no longer reachable
      // through this class, so every later read refetches its file.
      _cache = new MemoryCache(nameof(ConfigReadWriteHelper));
    }

    private static string GetCacheKey(string fullpath, string hostname)
    {
      // The two parts are concatenated with no separator. Example: host "srv01" and path
      // "D:\app\Config\x.xml" give "srv01D:\app\Config\x.xml". A null hostname yields the path
      // alone.
      return hostname + fullpath;
    }

    /// <summary>
    /// Get all the config values from adxeditionserverconfig.xml and adxeditionserver_config.ini
    /// </summary>
    /// <param name="xmlServer"></param>
    /// <param name="sadFsqClient"></param>
    /// <returns></returns>
    public static Dictionary<string, string> GetAdxEditionServerConfigIni(XmlDocument xmlServer, ISadFsq sadFsqClient, string profileId, bool useCache)
    {
      // Throws if the XML config cannot be fetched or parsed, so the INI fallback below is never
      // reached in that case.
      var configXml = ReadServerConfig(xmlServer, sadFsqClient, useCache);

      // LastOrDefault means that when several config entries share the profile id, the last one in
      // the file wins.
      var config = (from p in configXml.AdxSrvImp.Config where p.Id == profileId select p).LastOrDefault();
      if (config == null)
      {
        sadFsqClient.ConfigContext.MODULETRACE.Error($"{profileId} not found in config {GetAdxEditionServerConfigFilename(xmlServer)}");
        throw new Exception($"Config error : {profileId} not found in file {GetAdxEditionServerConfigFilename(xmlServer)}.");
      }
      //tirée du fichier INI
      Dictionary<string, string> configIniValues = null;
      // The INI file is read only when the service user or prefix name is missing. When both are
      // set, configIniValues stays null and the print engine type falls back to its default text.
      if (string.IsNullOrEmpty(config.General.User) || string.IsNullOrEmpty(config.General.PrefixName))
      { configIniValues = ReadConfigIniValues(xmlServer, sadFsqClient, useCache, config); }

      // The keys of the returned map are fixed. Integer flags greater than zero map to "on" and
      // all other values to "off"; for example, CleanTempDir 1 gives "on" and 0 gives "off". The
      // system type is "unix" only when the client platform is exactly "UNIX".
      return new Dictionary<string, string>
            {
                {"all.control.doconfig", "yes"},

                /*control.printenginetype*/
                {"all.control.printenginetype",configIniValues !=null && configIniValues.ContainsKey("all.control.printenginetype")
                ?configIniValues["all.control.printenginetype"]:"Crystal Report Print Engine"},
                /*control.systemtype*/
                {"all.control.systemtype",sadFsqClient.Platform == "UNIX" ? "unix" : "windows"},
                /*control.timestampconfig*/
                {"all.control.timestampconfig",""},

                /*host.fileseparator*/
                {"all.host.fileseparator",sadFsqClient.PfSeparator},
                /*host.installdatapath*/
                {"all.host.installdatapath",config.General.InstallPath},
                /*host.installtoolspath*/
                {"all.host.installtoolspath",config.General.InstallPath},
                /*host.language*/
                {"all.host.language",config.General.Lang},
                /*host.hostname*/
                {"all.host.localhost",config.General.Hostname},

                /*processsrv.adxsolsprof*/
                {"all.processsrv.adxsolsprof",config.General.AdxSolPrf},
                /*processsrv.odbcuserdsn*/
                {"all.processsrv.odbcuserdsn",config.General.OdbcUserDSN>0?"on":"off"},
                /*processsrv.cleantempdir*/
                {"all.processsrv.cleantempdir",config.General.CleanTempDir>0?"on":"off"},
                /*processsrv.forcefieldfont*/
                {"all.processsrv.forcefieldfont",config.General.ForceFieldFont>0?"on":"off"},
                /*processsrv.fieldfont*/
                {"all.processsrv.fieldfont",config.General.FieldFont},
                /*processsrv.nbmaxjobs*/
                {"all.processsrv.nbmaxjobs",config.Jobs.Max.ToString()},
                /*processsrv.restartrpts*/
                {"all.processsrv.restartrpts",config.General.Restartrpts>0?"on":"off"},
                /*processsrv.srvlang*/
                {"all.processsrv.srvlang",config.General.Lang},
                /*processsrv.srvport*/
                {"all.processsrv.srvport",config.General.Port.ToString()},
                /*processsrv.svcpassword*/
                {"all.processsrv.svcpassword",config.General.Pwd},
                /*processsrv.svcprefixname*/
                {"all.processsrv.svcprefixname",config.General.PrefixName},
                /*processsrv.svcuser*/
                {"all.processsrv.svcuser",config.General.User},
                /*processsrv.svcsafemode*/
                {"all.processsrv.svcsafemode",config.General.SafeMode>0?"on":"off"},

                /*print.jobs.successfuljobsstatusretention*/
                {"print.jobs.successfuljobsstatusretention",config.Jobs.SuccessfulJobsStatusRetention.ToString()},
                /*print.jobs.failedjobsstatusretention*/
                {"print.jobs.failedjobsstatusretention",config.Jobs.FailedJobsStatusRetention.ToString()},
                /*print.jobs.purgetimeproc*/
                {"print.jobs.purgetimeproc",config.Jobs.Purgetime.ToString()},
                /*print.jobs.vpallocbyjob*/
                {"print.jobs.vpallocbyjob",config.Jobs.Vpalloc.ToString()},

                /*print.log.number*/
                {"print.log.number",config.Log.Number.ToString()},
                /*print.log.on*/
                {"print.log.on",config.General.Log>0?"on":"off"},
                /*print.log.size*/
                {"print.log.size",config.Log.Size.ToString()},

                /*print.processes.killtimeproc*/
                {"print.processes.killtimeproc",config.Processes.Killtime.ToString()},
                /*print.processes.maxjobsbyprocess*/
                {"print.processes.maxjobsbyprocess",config.Processes.Maxjobsbyprocess.ToString()},
                /*print.processes.nbmaxproc*/
                {"print.processes.nbmaxproc",config.Processes.Max.ToString()},
                /*print.processes.nbminproc*/
                {"print.processes.nbminproc",config.Processes.Min.ToString()},
            };
    }

    /// <summary>
    /// Fills empty fields of config in place from the INI values and returns the INI dictionary so
    /// the caller can read the print engine type. Because config comes from ReadServerConfig, it
    /// may be the cached instance, in which case the filled values persist in the cache.
    /// </summary>
    private static Dictionary<string, string> ReadConfigIniValues(XmlDocument xmlServer, ISadFsq sadFsqClient,
      bool useCache, AdxEditionServerConfigXml.Config config)
    {
      var configIniValues = ReadEditionServerConfigInit(xmlServer, sadFsqClient, useCache);
      // The prefix name falls back to all.processsrv.svcprefixname, and otherwise to an empty
      // string.
      if (string.IsNullOrEmpty(config.General.PrefixName))
        config.General.PrefixName = configIniValues.ContainsKey("all.processsrv.svcprefixname")
          ? configIniValues["all.processsrv.svcprefixname"]
          : string.Empty;
      // The password is copied from the INI only together with the user. When User is already set,
      // Pwd is left as it is, even if empty.
      if (string.IsNullOrEmpty(config.General.User))
      {
        config.General.User = configIniValues.ContainsKey("all.processsrv.svcuser")
          ? configIniValues["all.processsrv.svcuser"]
          : string.Empty;
        config.General.Pwd = configIniValues.ContainsKey("all.processsrv.svcpassword")
          ? configIniValues["all.processsrv.svcpassword"]
          : string.Empty;
      }
      if (string.IsNullOrEmpty(config.General.Hostname))
        config.General.Hostname = configIniValues.ContainsKey("all.host.localhost")
          ? configIniValues["all.host.localhost"]
          : string.Empty;

      // The install path tries the INI tools path first. If that is still empty, the next step
      // falls back to configpath, so the install path ends up non-empty whenever configpath is.
      if (string.IsNullOrEmpty(config.General.InstallPath))
        config.General.InstallPath = configIniValues.ContainsKey("all.host.installtoolspath")
          ? configIniValues["all.host.installtoolspath"]
          : string.Empty;
      if (string.IsNullOrEmpty(config.General.InstallPath))
        config.General.InstallPath =
          xmlServer.DocumentElement.SelectSingleNode("./configpath").InnerText;
      // Tracing happens only when Config.GDEBUG is set. It logs the prefix, user and install path
      // but not the password.
      if (Config.GDEBUG)
      {
        sadFsqClient.ConfigContext.MODULETRACE.Debug( "ReadEditionServerConfigInit done");
        sadFsqClient.ConfigContext.MODULETRACE.Debug(
          "all.processsrv.svcprefixname/config.General.PrefixName=" + config.General.PrefixName);
        sadFsqClient.ConfigContext.MODULETRACE.Debug(
          "all.processsrv.svcuser/config.General.User=" + config.General.User);
        sadFsqClient.ConfigContext.MODULETRACE.Debug("all.host.installtoolspath/config.General.InstallPath=" + config.General.InstallPath);
      }

      return configIniValues;
    }

    public static string GetServerSolutionsConfigFilename(XmlDocument xmlServer)
    {
      const string FILENAME = "adxeditionserversolutions.xml";
      return xmlServer.DocumentElement.SelectSingleNode("./configpath").InnerText + @"\Config\" + FILENAME;
    }
    public static string GetServerName(XmlDocument xmlServer)
    {
      // The null-conditional makes this return null when the servername element is missing,
      // instead of throwing.
      return xmlServer.DocumentElement.SelectSingleNode("./servername")?.InnerText;
    }

    public static bool SaveServerSolutionsConfig(AdxEditionServerSolutionsXml.RootObject solutions, ISadFsq sadFsqClient, XmlDocument xmlServer)
    {
      // Saves an already built solutions object to the standard solutions path, with no conversion
      // step.
      return SaveServerSolutionsXml(GetServerName(xmlServer), sadFsqClient, GetServerSolutionsConfigFilename(xmlServer), solutions);
    }


    public static bool SaveServerSolutionsConfig(XmlDocument xmlServer, XmlDocument command, ISadFsq sadFsqClient)
    {
      // Deserializes the command document into the webadmin model and delegates to the converting
      // overload.
      return SaveServerSolutionsConfig(ReadWebAdminXml(command), xmlServer, sadFsqClient);
    }
    /// <summary>
    /// Converts webadmin solution descriptions into the edition-server solutions layout, grouping
    /// solutions under profiles, and then uploads the result.
    /// </summary>
    public static bool SaveServerSolutionsConfig(X3WebadminXml serverSolutions, XmlDocument xmlServer, ISadFsq sadFsqClient)
    {
      var fullRemotePath = GetServerSolutionsConfigFilename(xmlServer);
      var serverSolutionRoot = new AdxEditionServerSolutionsXml.RootObject();

      // The Request section's solutions are preferred. The Reply section is used only when Request
      // gives none, and if neither supplies a list, the loop below throws.
      var solutions = serverSolutions.Request?.Data.Solutions;
      if (solutions == null)
        solutions = serverSolutions.Reply?.Data.Solutions;

      // The first pass creates one profile per distinct solution.Profile, in first-seen order.
      // Example: profiles P1, P2, P1 produce two profiles, P1 and P2.
      var sites = new List<string>();
      foreach (var solution in solutions)
      {
        if (!sites.Contains(solution.Profile))
        {
          sites.Add(solution.Profile);
          var profile = new AdxEditionServerSolutionsXml.Profile
          {
            Id = solution.Profile
          };
          serverSolutionRoot.Lornetro.Profile.Add(profile);
        }
      }
      foreach (var solution in solutions)
      {
        // Single cannot fail here, because the first pass added exactly one profile for each id
        // that occurs.
        var site = (from p in serverSolutionRoot.Lornetro.Profile where p.Id == solution.Profile select p).Single();

        var sol = new AdxEditionServerSolutionsXml.Sol
        {
          Id = solution.Id,
          Cap = "",
          Multimain = solution.Multimain
        };
        // Collects the distinct hosts of main connexions. Its count decides Multimain below.
        var hostsMain = new List<string>();

        if (solution.Connexions?.Count > 0)
        {
          foreach (var cnx in solution.Connexions)
          {

            //si il y a des dossiers
            foreach (var dos in solution.Dossiers)
            {
              // One App is built per connexion and folder pair, and an App already present by
              // App.Equals is skipped. Example: two connexions and three folders give up to six
              // apps.
              var app = new AdxEditionServerSolutionsXml.App
              {
                Folder = dos.Id,
                Host = cnx?.Host?.Id,
                Id = cnx?.Id,
                Port = cnx?.Port?.Id.ToString(),
                Type = cnx?.Type
              };
              //add app if not already present
              var findLast = (from item in sol.Grpapps.App where item.Equals(app) select item).LastOrDefault();
              if (findLast == null)
              {
                sol.Grpapps.App.Add(app);
              }
              // A host counts as main when it is non-empty and its connexion type is empty or
              // equals "MAIN", ignoring case.
              if (!string.IsNullOrEmpty(app.Host) && !hostsMain.Contains(app.Host) &&
                  (string.IsNullOrEmpty(app.Type) || app.Type != null && app.Type.Equals("MAIN", StringComparison.InvariantCultureIgnoreCase)))
              {
                hostsMain.Add(app.Host);
              }
            }
            //si il n'y a pas de dossiers
            if (solution.Dossiers.Count == 0)
            {
              // Without folders, one App per connexion is added with no Folder, and without the
              // duplicate check used above.
              var app = new AdxEditionServerSolutionsXml.App
              {
                Host = cnx?.Host?.Id,
                Id = cnx?.Id,
                Port = cnx?.Port?.Id.ToString(),
                Type = cnx?.Type
              };
              sol.Grpapps.App.Add(app);
              if (!string.IsNullOrEmpty(app.Host) && !hostsMain.Contains(app.Host) &&
                  (string.IsNullOrEmpty(app.Type) || app.Type != null && app.Type.Equals("MAIN", StringComparison.InvariantCultureIgnoreCase)))
              {
                hostsMain.Add(app.Host);
              }
            }
          }
          // The solution's direct connection details come from the first connexion only.
          var firstConnexion = solution.Connexions[0];
          sol.Adxcnx = new AdxEditionServerSolutionsXml.Adxcnx
          {
            Host = firstConnexion.Host?.Id,
            Port = firstConnexion.Port?.Id,
            Usr = firstConnexion.User,
            Psswd = firstConnexion.Pass
          };
        }
        // Multimain is computed only when the solution did not supply it. It becomes "1" for more
        // than one distinct main host and "" otherwise; example: hosts A typed MAIN and B untyped
        // give "1".
        if (string.IsNullOrEmpty(sol.Multimain))
        {
          var hostMainCounter = hostsMain.Count;
          sol.Multimain = hostMainCounter > 1 ? "1" : "";
        }
        // The ODBC Host falls back to HostnamePublic when the internal host is empty, while
        // Internalhost keeps the original value, which may be empty.
        if (solution.Odbc != null)
          sol.Odbc = new AdxEditionServerSolutionsXml.Odbc
          {
            Id = solution.Odbc.Id,
            Db = solution.Odbc.Db,
            Port = solution.Odbc.Port,
            PortPublic = solution.Odbc.PortPublic,
            Host = !string.IsNullOrEmpty(solution.Odbc.Host) ? solution.Odbc.Host : solution.Odbc.HostnamePublic,
            Hostnamepublic = solution.Odbc.HostnamePublic,
            Base = solution.Odbc.Base,
            Internalhost = solution.Odbc.Host,
            Instance = solution.Odbc.Instance,
            Driver = solution.Odbc.Driver,
            OdbcEncrypt = solution.Odbc.OdbcEncrypt,
            TrustServerCertificate = solution.Odbc.TrustServerCertificate
          };
        site.Grpsols.Sol.Add(sol);
      }
      return SaveServerSolutionsXml(GetServerName(xmlServer), sadFsqClient, fullRemotePath, serverSolutionRoot);
    }

    private static bool SaveServerSolutionsXml(string servername, ISadFsq sadFsqClient, string fullRemotePath, AdxEditionServerSolutionsXml.RootObject serverSolutionRoot)
    {
      // UTF-8 without a byte-order mark, so the uploaded text does not begin with a BOM.
      Encoding NoBOMEncoding = new UTF8Encoding(false);

      var stream = new MemoryStream();

      using (var xmlTextWriter = new XmlTextWriter(stream, NoBOMEncoding))
      {
        xmlTextWriter.Formatting = System.Xml.Formatting.Indented;
        xmlTextWriter.Indentation = 2;
        // Only the Lornetro part is serialized, so its type supplies the root element of the file.
        var serializer = new XmlSerializer(serverSolutionRoot.Lornetro.GetType());
        serializer.Serialize(xmlTextWriter, serverSolutionRoot.Lornetro);
      }
      // The serialized bytes are turned back into text with Encoding.Default, because PutFile
      // takes a string.
      var result = sadFsqClient.PutFile(fullRemotePath, Encoding.Default.GetString(stream.ToArray()));
      if (result == "OK")
      {
        sadFsqClient.ConfigContext.MODULETRACE.Info("Solutions configuration has been updated: " + fullRemotePath);

        // Evicts the cached solutions for this path and server, so the next ReadServerSolutions
        // call fetches the new file.
        _cache.Remove(GetCacheKey(fullRemotePath, servername));
      }
      else
      {
        sadFsqClient.ConfigContext.MODULETRACE.Error("Error(s) in solutions configuration update (" + fullRemotePath + ") : " +
                                                result);
        return false;
      }

      return true;
    }

    public static X3WebadminXml ReadWebAdminXml(XmlDocument xmlContent)
    {
      X3WebadminXml content = null;
      var ser = new XmlSerializer(typeof(X3WebadminXml));
      using (var reader = new XmlNodeReader(xmlContent))
      {
        // Errors in XmlSerializer.Deserialize surface as InvalidOperationException and reach the
        // caller unchanged.
        content = (X3WebadminXml)ser.Deserialize(reader);
      }
      return content;
    }

    /// <summary>
    /// Replaces the whole config file with exactly the given entries. Profiles left out of configs
    /// are not kept.
    /// </summary>
    public static bool SaveServerConfig(XmlDocument xmlServer, ISadFsq sadFsqClient, List<AdxEditionServerConfigXml.Config> configs)
    {
      var fullRemotePath = GetAdxEditionServerConfigFilename(xmlServer);
      var rootObject = new AdxEditionServerConfigXml.RootObject();

      rootObject.AdxSrvImp.Config = configs;
      Encoding noBOMEncoding = new UTF8Encoding(false);

      var stream = new MemoryStream();

      using (var xmlTextWriter = new XmlTextWriter(stream, noBOMEncoding))
      {
        xmlTextWriter.Formatting = System.Xml.Formatting.Indented;
        xmlTextWriter.Indentation = 2;
        var serializer = new XmlSerializer(rootObject.AdxSrvImp.GetType());
        serializer.Serialize(xmlTextWriter, rootObject.AdxSrvImp);
      }

      var result = sadFsqClient.PutFile(fullRemotePath, Encoding.Default.GetString(stream.ToArray()));
      if (result == "OK")
      {
        // After a successful write, the INI file is moved to .bak. The outcome of that move does
        // not change the return value.
        RenameAdxEditionServerIfExist(xmlServer, sadFsqClient);
        sadFsqClient.ConfigContext.MODULETRACE.Info("Configuration has been updated: " + fullRemotePath);

        // Evicts the cached XML config so that GetAdxEditionServerConfigIni sees the new values on
        // its next call.
        _cache.Remove(GetCacheKey(fullRemotePath, GetServerName(xmlServer)));
      }
      else
      {
        sadFsqClient.ConfigContext.MODULETRACE.Error("Error(s) in configuration update (" + fullRemotePath + ") : " +
                                                result);
        return false;
      }

      return true;
    }

    /// <summary>
    /// Build batch file for Linux servers publication
    /// </summary>
    /// <param name="exeName"></param>
    /// <param name="destDir"></param>
    /// <param name="batFilename"></param>
    /// <param name="xmlFileName"></param>
    /// <param name="batAction"></param>
    /// <param name="solutionName"></param>
    /// <param name="xmlReportServer"></param>
    /// <param name="x3Webadmin"></param>
    /// <param name="sadFsqClient"></param>
    public static void BuildAndSaveBat(string exeName, string destDir, string batFilename, string xmlFileName,
      string batAction, string solutionName, XmlDocument xmlReportServer, X3WebadminXml x3Webadmin, ISadFsq sadFsqClient)
    {
      // The script syntax follows the OS the console runs on, not the remote platform. Non-Windows
      // uses "#" comments and a "\" line continuation; Windows uses "REM" and "^".
      var isConsoleRunningOnWindows = SolutionHelper.IsConsoleRunningOnWindows();
      var remark = !isConsoleRunningOnWindows ? "#" : "REM";

      // The executable path is the entry assembly's directory joined to exeName with the local
      // separator.
      var exe = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + Config.LocalPlatformSep + exeName;
      var monoCommand = !isConsoleRunningOnWindows ? "mono " : "";
      var configPath = xmlReportServer.DocumentElement.SelectSingleNode("./configpath").InnerText;
      var servername = xmlReportServer.DocumentElement.SelectSingleNode("./servername").InnerText;
      var port = sadFsqClient.GetPort();
      // Null when there is no module element. A module element without a name attribute makes this
      // line throw.
      var processsrvname = xmlReportServer.DocumentElement.SelectSingleNode("./module")?.Attributes["name"].InnerText;

      var separator = !isConsoleRunningOnWindows ? "\\" : "^";
      var serviceAccountPass = "ENTER_THE_ACCOUNT_PASSWORD";
      // The service user is resolved in order from three sources: the reply's AllProcessSvcUser,
      // then the last INI parameter entry, then the client's own user.
      var svcuser = x3Webadmin.Reply?.Data.AllProcessSvcUser;

      if (string.IsNullOrEmpty(svcuser))
      {
        // we get the service user from ini for Sage X3 version before 12
        var findLastVal = x3Webadmin.Reply.Data.Params?.FindLast(p => p.Id == "all.processsrv.svcuser");
        // FindLast picks the last parameter with the id all.processsrv.svcuser, and its ValueInit
        // is used.
        svcuser = findLastVal?.ValueInit;
      }
      if (string.IsNullOrEmpty(svcuser))
      {
        svcuser = sadFsqClient.GetUser();
      }

      // Any batAction other than the two handled cases keeps this default heading.
      var action = "Configure PrintServer";
      switch (batAction)
      {
        case "publishAdd":
          action = "Add solution in the PrintServer ";
          break;
        case "publishSet":
          action = "Publish solution(s) in the PrintServer ";
          break;
      }

      // Every line added to the script starts with the remark marker, including the command lines
      // built below.
      var solution = remark + " " + action + " " + processsrvname + ", server " + servername + " " +
                     Config.LocalPlatformBr;
      solution += remark + " Please, replace the value '" + serviceAccountPass + "' by the '" + svcuser +
                  "' password." + Config.LocalPlatformBr;
      solution += remark + " " + Config.LocalPlatformBr;
      solution += remark + " To crypt your password, please enter the command: " + Config.LocalPlatformBr;
      // Convert.ToChar(34) is a double quote and Convert.ToChar(39) a single quote. The executable
      // path is wrapped in double quotes, the log file name in single quotes.
      solution += remark + " " + monoCommand + Convert.ToChar(34) + exe + Convert.ToChar(34) +
                  " -cryptpassphrase:" + serviceAccountPass + " -quiet  -logfile:" + Convert.ToChar(39) + "encrypt.tra" +
                  Convert.ToChar(39) + Config.LocalPlatformBr;
      solution += remark + " " + Config.LocalPlatformBr;
      // Command lines end with the continuation separator and a newline, so the parts that follow
      // belong to the same command.
      solution += remark + " " + monoCommand + exe + " " + "-host:'" + servername + "' " + separator + Config.LocalPlatformBr;
      solution += remark + " " + "-name:" + Convert.ToChar(39) + processsrvname + Convert.ToChar(39) + " ";
      var solutionAccount = string.Empty;
      // For publishAdd with a name, the script gets a -solution argument and extra account details
      // taken only from the matching solution node.
      if (batAction == "publishAdd" && !string.IsNullOrEmpty(solutionName))
      {
        solution += " -solution:" + Convert.ToChar(39) + solutionName + Convert.ToChar(39) + " ";
        solutionAccount = GenerateSolutionAccount(xmlReportServer.DocumentElement.SelectSingleNode("//solution[@id='" + solutionName + "']"), sadFsqClient, servername);
      }
      else if (batAction == "publishSet")
      {
        // For publishSet, account segments are gathered from every solution element. A segment
        // already contained in the accumulated text, by substring search, is skipped.
        var nodeSolutions = xmlReportServer.DocumentElement.SelectNodes("//solution");
        if (nodeSolutions != null)
          foreach (XmlNode nodeSolution in nodeSolutions)
          {
            _ = nodeSolution.Attributes["id"]?.InnerText;
            var account = GenerateSolutionAccount(nodeSolution, sadFsqClient, servername);
            if (!string.IsNullOrEmpty(account) && solutionAccount.IndexOf(account) < 0)
              solutionAccount += account;
          }
      }

      solution += "-configpath:" + Convert.ToChar(39) + configPath + Convert.ToChar(39) + " " + separator +
                  Config.LocalPlatformBr;
      // Example: for server srv01, user svc and port 1801, the value begins
      // "host=srv01;user=svc;pass=" followed by the fixed text from serviceAccountPass, then
      // ";port=1801;", and then any extra account segments.
      solution += remark + " " + "-account:" + Convert.ToChar(39) + "host=" + servername + ";" + "user=" +
                  svcuser + ";" + "pass=" + serviceAccountPass + ";" + "port=" + port + ";" + solutionAccount + Convert.ToChar(39) + " " +
                  separator + Config.LocalPlatformBr;
      solution += remark + " " + "-" + batAction + ":" + Convert.ToChar(39) + xmlFileName + Convert.ToChar(39) + " ";
      // The log name is the script name with its extension replaced by .tra. Example: "publish.sh"
      // gives "publish.tra".
      solution += "-logfile:" + Convert.ToChar(39) + Path.GetFileNameWithoutExtension(batFilename) + ".tra" +
                  Convert.ToChar(39);
      // The script is written locally under destDir, replacing any existing file of that name.
      File.WriteAllText(Path.Combine(destDir, batFilename), solution);
    }

    /// <summary>
    /// Builds an extra account segment for a solution whose first connexion host differs from the
    /// primary server. Returns an empty string when the node is null, has no host id, or names the
    /// primary server.
    /// </summary>
    private static string GenerateSolutionAccount(XmlNode nodeSolution, ISadFsq sadFsqClient, string primaryServername)
    {
      var account = string.Empty;
      if (nodeSolution != null)
      {
        var hostNode = nodeSolution.SelectSingleNode("./connexions/connexion/host");
        var hostname = hostNode?.Attributes["id"]?.InnerText;
        if (hostNode != null && !string.IsNullOrEmpty(hostname) && hostname != primaryServername)
        {
          account = "host=" + hostname + ";";
          var server = ServerProvider.GetServer(hostname, sadFsqClient.ConfigContext);
          var user = server.GetUser();
          // User and pass entries are added together, and only when the resolved server reports a
          // user. Example: host srv02 with user u2 and port 1802 gives "host=srv02;user=u2;pass="
          // followed by the fixed text, then ";port=1802;".
          if (!string.IsNullOrEmpty(user))
          {
            account += "user=" + user + ";";
            account += "pass=ENTER_THE_ACCOUNT_PASSWORD;";
          }
          var port = server.GetPort();
          if (!string.IsNullOrEmpty(port))
          {
            account += "port=" + port + ";";
          }
        }
      }
      return account;
    }

    /// <summary>
    /// Build configuration the XML file for Linux servers publication
    /// </summary>
    /// <param name="destDir"></param>
    /// <param name="configXmlFilename"></param>
    /// <param name="requestIdAction"></param>
    /// <param name="x3Webadmin"></param>
    public static void BuildAndSaveXmlConfig(string destDir, string configXmlFilename, string requestIdAction,
      X3WebadminXml x3Webadmin)
    {
      var optionDictionary = new Dictionary<string, string>();

      // Flattens the reply parameters into id/value pairs. For a repeated id, the first occurrence
      // wins.
      foreach (var param in x3Webadmin.Reply.Data.Params)
      {
        if (!optionDictionary.ContainsKey(param.Id))
        {
          optionDictionary.Add(param.Id, param.ValueInit);
        }
      }

      var newRoot = new X3WebadminXml
      {
        Request = new Reply()
      };
      newRoot.Request.Data.TextValue = string.Empty;
      newRoot.Request.Id = requestIdAction;
      // Subtracting one DateTime.Now from another gives an elapsed time of roughly zero.
      var diff = DateTime.Now.Subtract(DateTime.Now);
      newRoot.Request.SetStartDateTime(DateTime.Now);
      newRoot.Request.ElapsedTime = diff;
      newRoot.Request.Status = "ok";

      // These sections are set to null so that XmlSerializer, which by default omits null
      // reference members, leaves them out. Only the solutions remain in the request data.
      newRoot.Reply = null;
      newRoot.Request.Data.Params = null;
      newRoot.Request.Data.Categories = null;
      newRoot.Request.Data.Datatypes = null;
      newRoot.Request.Data.Services = null;
      newRoot.Request.Data.Solutions = x3Webadmin.Reply.Data.Solutions;
      var configXml = SerializeToXml(newRoot);


      // The XPath relies on the serialized element names being x3webadmin/request/data. If they
      // differ, dataNode is null and AppendChild throws.
      var dataNode = configXml.SelectSingleNode("x3webadmin/request/data");
      foreach (var paramx in optionDictionary)
      {
        // Each trimmed parameter id becomes an element name. CreateElement throws XmlException for
        // an id that is not a valid XML name.
        var newxml = configXml.CreateElement(paramx.Key.Trim());
        newxml.InnerText = paramx.Value;
        dataNode.AppendChild(newxml);
      }

      // File.CreateText creates the file or overwrites an existing one.
      using (var xmlTextWriter =
        new XmlTextWriter(File.CreateText(Path.Combine(destDir, configXmlFilename))))
      {
        xmlTextWriter.Formatting = System.Xml.Formatting.Indented;
        xmlTextWriter.Indentation = 2;
        configXml.Save(xmlTextWriter);
      }
    }
    /// <summary>
    /// Writes the same request document as BuildAndSaveXmlConfig, with the solutions copied from
    /// the reply but without appending the parameter elements.
    /// </summary>
    public static void BuildAndSaveXmlPrintSolution(string actionRequested, string destDir, string configXmlFilename,
      X3WebadminXml x3Webadmin)
    {
      var newRoot = new X3WebadminXml
      {
        Request = new Reply()
      };
      newRoot.Request.Data.TextValue = string.Empty;
      newRoot.Request.Id = actionRequested;
      var diff = DateTime.Now.Subtract(DateTime.Now);
      newRoot.Request.SetStartDateTime(DateTime.Now);
      newRoot.Request.ElapsedTime = diff;
      newRoot.Request.Status = "ok";
      newRoot.Reply = null;
      newRoot.Request.Data.Params = null;
      newRoot.Request.Data.Categories = null;
      newRoot.Request.Data.Datatypes = null;
      newRoot.Request.Data.Services = null;
      newRoot.Request.Data.Solutions = x3Webadmin.Reply.Data.Solutions;
      var configXml = SerializeToXml(newRoot);
      using (var xmlTextWriter =
        new XmlTextWriter(File.CreateText(Path.Combine(destDir, configXmlFilename))))
      {
        xmlTextWriter.Formatting = System.Xml.Formatting.Indented;
        xmlTextWriter.Indentation = 2;
        configXml.Save(xmlTextWriter);
      }
    }

    /// <summary>
    /// Serializes any object with XmlSerializer straight into a new XmlDocument through a navigator
    /// writer. The document is complete only once the writer is disposed at the end of the using
    /// block.
    /// </summary>
    public static XmlDocument SerializeToXml<T>(T source)
    {
      var doc = new XmlDocument();
      using (var writer = doc.CreateNavigator().AppendChild())
      {
        var s = new XmlSerializer(typeof(T));
        s.Serialize(writer, source);
      }
      return doc;
    }


    /// <summary>
    /// Every cache entry this class adds expires this many minutes after insertion, an absolute
    /// lifetime that is not renewed by reads.
    /// </summary>
    private static readonly int MinutesAferExpiration = 5;
    /// <summary>
    /// Starts as the process-wide MemoryCache.Default, shared with any other code in the process
    /// that uses it, until ResetCache replaces it with a private named instance.
    /// </summary>
    private static MemoryCache _cache = MemoryCache.Default;
  }
}
