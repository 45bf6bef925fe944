namespace WSIG.Controllers
{
  using global::System;
  using global::System.IO;
  using Microsoft.AspNetCore.Http;
  using Microsoft.AspNetCore.Mvc;
  using WSIG.Models;
  using System.Linq;
  using System.Net;
  using Newtonsoft.Json;
  using System.Xml.Xsl;
  using global::System.Xml;
  using global::System.IO.Compression;
  using global::System.Threading.Tasks;
  using Microsoft.Extensions.Configuration;

  [Route("wsig/chairside")]
  [ApiController]
  public class ChairsideController : ControllerBase
  {
    public class SubmitResult
    {
      public string version { get; set; }
      public int timestamp { get; set; }
      public string confirmation { get; set; }
      public string filename { get; set; }
      public string checksum { get; set; }
    }

    readonly TokenContext _TokenContext;
    readonly IConfiguration _Configuration;
    readonly Settings _settings;
    readonly string fileExtension_3Shape_Container = ".3oxz";
    readonly string fileExtension_3Shape_Xml = ".3ox";

    public ChairsideController(TokenContext context, IConfiguration configuration)
    {
      _TokenContext = context;
      _Configuration = configuration;
      _settings = new Settings(_Configuration);

      Serilog.Log.Logger.Information("ChairsideController started with export_path: {0}", _settings.export.path);

      if (_TokenContext.TokenItems.Count() == 0)
      { // mockup tokens for development
        // Authentication
        _TokenContext.TokenItems.Add(new Token { TokenType = "Authentication", Name = "x-token", Id = "<authentication-token-1>" });
        _TokenContext.TokenItems.Add(new Token { TokenType = "Authentication", Name = "x-token", Id = "<authentication-token-2>" });

        // Authorization
        _TokenContext.TokenItems.Add(new Token { TokenType = "Authorization", Name = "partner-id", Id = "<partner-id-1>" });
        _TokenContext.TokenItems.Add(new Token { TokenType = "Authorization", Name = "partner-id", Id = "<partner-id-2>" });

        _TokenContext.SaveChanges();
      }
    }

    /// <summary>
    /// dummy request for testing connectivity and authentication
    /// </summary>
    /// <param name="sXtoken"></param>
    /// <returns>string "Connection test result"</returns>
    [HttpPost("open")]
    public ActionResult<string> Open([FromForm(Name = "x-token")]string sXtoken)
    {
      Token token = _TokenContext.TokenItems.Find(sXtoken);
      if (token == null || token.TokenType != "Authentication")
      {
        Serilog.Log.Logger.Warning("Open: FORBIDDEN");
        return StatusCode(Convert.ToInt32(HttpStatusCode.Forbidden), "FORBIDDEN"); 
      }
      Serilog.Log.Logger.Information("Open: ACCEPTED");
      return StatusCode(Convert.ToInt32(HttpStatusCode.OK), "ACCEPTED");
    }

    /// <summary>
    /// transform a valid 3Shape 3oxz container (ZIP) to a valid privoLio container aading a info.cdx file
    /// </summary>
    /// <param name="tempPath">temporary path of the uploaded file</param>
    /// <param name="fileName">filename of the uploaded file</param>
    /// <param name="filePathTemp">Absolute filepath of the uploaded file</param>
    protected void _transform3Shape(string tempPath, string fileName, string filePathTemp)
    {
      try
      {
        if (System.IO.File.Exists(filePathTemp) && string.Compare(System.IO.Path.GetExtension(fileName), fileExtension_3Shape_Container) == 0) // only transform valid 3Shape 3oxz container files
        {
          Serilog.Log.Logger.Information("3oxz container found. Starting creation of info.cdx file");

          // try to read the 3oxz container and scan for xml file
          using (ZipArchive archive = ZipFile.Open(filePathTemp, ZipArchiveMode.Update))
          {
            Serilog.Log.Logger.Information("Archive loaded. Searching for xml file");
            foreach (ZipArchiveEntry entry in archive.Entries)
            {
              string entryName = entry.FullName;

              if (System.IO.Path.GetExtension(entryName).Equals(fileExtension_3Shape_Xml, StringComparison.OrdinalIgnoreCase))
              { // transform this xml file to a info.cdx file
                Serilog.Log.Logger.Information("Xml file found. Starting transformation");
                string tempEntryFileName = System.IO.Path.Combine(tempPath, System.IO.Path.GetFileName(entryName));
                entry.ExtractToFile(tempEntryFileName, true);

                XslCompiledTransform transform = new XslCompiledTransform();
                transform.Load(System.IO.Path.Combine(AppContext.BaseDirectory, "xsl", "ThreeShape_3oxz.xsl"));

                XsltArgumentList transformArguments = new XsltArgumentList();
                transformArguments.AddParam("current-datetime", "", XmlConvert.ToString(DateTime.Now, XmlDateTimeSerializationMode.Utc));

                string infoFilePath = System.IO.Path.Combine(tempPath, "info.cdx");
                using (XmlReader reader = XmlReader.Create(tempEntryFileName, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }))
                using (XmlWriter writer = XmlWriter.Create(infoFilePath))
                {
                  transform.Transform(reader, transformArguments, writer);
                }

                archive.CreateEntryFromFile(infoFilePath, "info.cdx");
                Serilog.Log.Logger.Information("Transformation done. File added to archive");

                break; // there can only be one xml file in a 3Shape 3oxz container, so we can leave the archive now
              }
            }
          }

          Serilog.Log.Logger.Information("3oxz container transformation finished");
        }
      }
      catch
      {
        Serilog.Log.Logger.Error("Error during 3Shape transformation");
        throw;
      }
    }

    /// <summary>
    /// submit new file for processing
    /// </summary>
    /// <param name="sXtoken">authentication - sent in form post</param>
    /// <param name="sPartnerId">authorization - sent in form post</param>
    /// <returns>Submit Result</returns>
    [HttpPost("submit")]
    [RequestFormLimits(MultipartBodyLengthLimit = int.MaxValue)]
    [RequestSizeLimit(int.MaxValue)]
    public async Task<ActionResult<SubmitResult>> Submit([FromForm(Name = "x-token")]string sXtoken, [FromForm(Name = "partner-id")]string sPartnerId)
    {
      SubmitResult Result = null;
      Token token, partner;

      token = _TokenContext.TokenItems.Find(sXtoken);
      partner = _TokenContext.TokenItems.Find(sPartnerId);
      if (token == null || partner == null || token.TokenType != "Authentication" || partner.TokenType != "Authorization")
      {
        Serilog.Log.Logger.Warning("Submit: FORBIDDEN");
        return StatusCode(Convert.ToInt32(HttpStatusCode.Forbidden), "FORBIDDEN");
      }

      string tempPath = String.Empty;
      string fileName = String.Empty;
      string filePathTemp = String.Empty;
      if (HttpContext.Request.Form.Files.Count > 0 && HttpContext.Request.Form.Files[0].Length > 0)
      {
        IFormFile file = HttpContext.Request.Form.Files[0];
        tempPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.GetRandomFileName()); // per-request working directory inside the temp folder
        System.IO.Directory.CreateDirectory(tempPath);
        fileName = System.IO.Path.GetFileName(file.FileName);
        filePathTemp = System.IO.Path.Combine(tempPath, fileName); // create absolute filepath from our temp directory
        Result = new SubmitResult();

        using (FileStream fs = new FileStream(filePathTemp, FileMode.Create)) // save to temp folder
        {
          await file.CopyToAsync(fs); // process received file from post

          using (var sha256 = global::System.Security.Cryptography.SHA256.Create()) // generate checksum
          {
            fs.Position = 0;
            Result.checksum = BitConverter
                .ToString(sha256.ComputeHash(fs))
                .Replace("-", String.Empty);
          }
        }

        Serilog.Log.Logger.Information("Received file save to temporary path: {0}", filePathTemp);

        Result.version = "1.0";
        Result.timestamp = (int)DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
        Result.confirmation = "";
        Result.filename = file.FileName;
      }

      if (Result == null)
      {
        Serilog.Log.Logger.Warning("Submit: NO FILE");
        return StatusCode(Convert.ToInt32(HttpStatusCode.BadRequest), "NO FILE");
      }

      try
      {
        _transform3Shape(tempPath, fileName, filePathTemp); // attempt to transform a 3Shape 3oxz container if detected. Will otherwise do nothing.

        string sFileExportPath = System.IO.Path.Combine(_settings.export.path, fileName);
        System.IO.Directory.CreateDirectory(_settings.export.path);
        System.IO.File.Delete(sFileExportPath); // if another file already exists, delete it
        System.IO.File.Copy(filePathTemp, sFileExportPath);

        if (System.IO.File.Exists(sFileExportPath))
        {
          Serilog.Log.Logger.Information("File {0} moved from from temporary path {1} to export path {2}", fileName, filePathTemp, sFileExportPath);
        }
      }
      finally
      {
        System.IO.Directory.Delete(tempPath, true); // remove working directory from temporary folder, also when the transformation or the export failed
      }

      Serilog.Log.Logger.Information("Submit: {0}{1}", Environment.NewLine, JsonConvert.SerializeObject(Result));

      return StatusCode(Convert.ToInt32(HttpStatusCode.OK), Result);
    }
  }
}
