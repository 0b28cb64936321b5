/*
 * Exports a Crystal Reports file to a semicolon-separated CSV for COM callers. GerarCSV loads
 * ArquivoRPT and points the report and its subreports at bdServer and bdName. It gives each
 * parameter that has no default values a blank of its type, then overrides parameters named in
 * Filtros. Last, it replaces ArquivoDestino with the export. Filtros holds name=value pairs split
 * by "|", and names may be written as {?Name}.
 */
using System;


using Z.Dapper.Plus;



using System.Data.OleDb;
using System.Data.SqlClient;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Shared;


namespace SafeVeltatecNFeNFCeUtils
{
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.ProgId("SafeVeltatecNFeNFCeUtils.SafeRPT")]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public class SafeRPT : ISafeRPT
    {

        public string bdServer { get; set; }    
        public string bdName { get; set; }
        public string bdPassword { get; set; }

        public string Filtros { get; set; }


        public string ArquivoRPT { get; set; }
        public string ArquivoDestino { get; set; }

        public string GerarCSV()
        {
            ReportDocument cryRpt = new ReportDocument(); 

            cryRpt.Load(this.ArquivoRPT);


            // Logon is set here and again after the subreports. The login name is always "sa";
            // only password, server and database come from the properties.
            cryRpt.SetDatabaseLogon("sa", bdPassword, bdServer, bdName);
             // A main report just loaded is not a subreport, so this branch runs and repoints the
             // logon and first data source connection of each subreport.
             if (!cryRpt.IsSubreport)
             {
                foreach (ReportDocument subRpt in cryRpt.Subreports)
                    {
                        subRpt.SetDatabaseLogon("sa", bdPassword, bdServer, bdName);
                        // Index 0 requires each subreport to have at least one data source
                        // connection.
                        subRpt.DataSourceConnections[0].SetConnection(bdServer, bdName, "sa", bdPassword);
                    }

                    cryRpt.SetDatabaseLogon("sa", bdPassword, bdServer, bdName);
                    cryRpt.DataSourceConnections[0].SetConnection(bdServer, bdName, "sa", bdPassword);
             }


            foreach (ParameterField pf in cryRpt.ParameterFields)
            {
                // A parameter with no default values gets an empty string, false or 0 by its type;
                // date and other types are left unset here.
                if (pf.DefaultValues.Count == 0)
                {
                    /*Padrao*/
                    if (pf.ParameterValueType == ParameterValueKind.StringParameter)
                    {
                        cryRpt.SetParameterValue(pf.Name, "");
                    }
                    if (pf.ParameterValueType == ParameterValueKind.BooleanParameter)
                    {
                        cryRpt.SetParameterValue(pf.Name, false);
                    }
                    if (pf.ParameterValueType == ParameterValueKind.NumberParameter)
                    {
                        cryRpt.SetParameterValue(pf.Name, 0);
                    }
                    if (pf.ParameterValueType == ParameterValueKind.CurrencyParameter)
                    {
                        cryRpt.SetParameterValue(pf.Name, 0);
                    }


                } 
                // Filtros is parsed again for each parameter field. A pair only acts on the
                // parameter whose name matches it, ignoring letter case.
                if (!DraveMex.UtilsString.IsEmpty(this.Filtros))
                {
                    foreach (string xParametros in this.Filtros.Split("|".ToCharArray()))
                    {

                        if (!DraveMex.UtilsString.IsEmpty(xParametros))
                        {
                            string[] xParametro = xParametros.Split("=".ToCharArray());
                            // Strips the {? and } markers, so "{?DataIni}=03/12/2011" and
                            // "DataIni=03/12/2011" both name DataIni.
                            xParametro[0] = xParametro[0].Replace("{?", "").Replace("}", "");
 
                            if (xParametro[0].ToUpper() == pf.Name.ToUpper())
                            {
                                /*No programa deve ficar assim 03/12/2011|*/
                                switch (pf.ParameterValueType)
                                {
                                    case ParameterValueKind.StringParameter:
                                        // The value is the text between the first and any second
                                        // "=" in the pair.
                                        cryRpt.SetParameterValue(xParametro[0], xParametro[1]);
                                        break;
                                    case ParameterValueKind.BooleanParameter:
                                        // Any value other than TRUE, in any letter case, sets
                                        // false.
                                        if (xParametro[1].ToUpper() == "TRUE")
                                        {
                                            cryRpt.SetParameterValue(xParametro[0], true);
                                        }
                                        else
                                        {
                                            cryRpt.SetParameterValue(xParametro[0], false);
                                        }
                                        break;
                                    case ParameterValueKind.DateParameter:
                                        // Convert.ToDateTime follows the current culture, so
                                        // "03/12/2011" reads as 3 December under a day-first
                                        // culture.
                                        cryRpt.SetParameterValue(xParametro[0], Convert.ToDateTime(xParametro[1]));
                                        break;
                                    default:
                                        // Number, currency and all other types go through DraveMex
                                        // ToDecimal.
                                        cryRpt.SetParameterValue(xParametro[0], DraveMex.UtilsFormater.ToDecimal(xParametro[1]));
                                        break;
                                }
                                   
                            }
                        }
                    }
                }
            }


            ExportOptions CrExportOptions;
            CharacterSeparatedValuesFormatOptions csvFormatOptions;
            DiskFileDestinationOptions DiskOpts;

            CrExportOptions = cryRpt.ExportOptions;
            CrExportOptions.ExportFormatType = ExportFormatType.CharacterSeparatedValues;

            csvFormatOptions = ExportOptions.CreateCharacterSeparatedValuesFormatOptions();
            csvFormatOptions.ExportMode = CsvExportMode.Standard;
            csvFormatOptions.ReportSectionsOption = CsvExportSectionsOption.ExportIsolated;
            csvFormatOptions.GroupSectionsOption = CsvExportSectionsOption.ExportIsolated;
            // Fields get no quote delimiter and are separated by semicolons.
            csvFormatOptions.Delimiter = string.Empty;
            csvFormatOptions.SeparatorText = ";";
            csvFormatOptions.PreserveNumberFormatting = true;

            DiskOpts = new DiskFileDestinationOptions();
            DiskOpts.DiskFileName = this.ArquivoDestino;
            CrExportOptions.DestinationOptions = DiskOpts;
            CrExportOptions.ExportDestinationType = ExportDestinationType.DiskFile;

            CrExportOptions.ExportFormatType = ExportFormatType.CharacterSeparatedValues;
            CrExportOptions.ExportFormatOptions = csvFormatOptions;

            // The old destination file is removed before the export writes the new one.
            DraveMex.Files.DeleteFile(this.ArquivoDestino);
            cryRpt.Export(CrExportOptions);


            // The return value carries no status; it is empty whenever the export finishes.
            return "";
        }
    }
}
