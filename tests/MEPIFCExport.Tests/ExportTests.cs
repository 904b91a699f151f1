/*
 * Exports drawings built by Host through MEPExportBridge and checks the IFC text it writes. Each
 * test opens a drawing described in XML and writes a dictionary whose tables are keyed either by a
 * part's GUID or by a proxy name made from domain and part type. Export then fills the options
 * with a fresh output file, that dictionary and the drawing's MEP objects, captures console output
 * and returns the file's text. Count and regular expressions then check which entities, types,
 * properties, ports and connections were written. One test checks placement resolution directly,
 * without an export.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Autodesk.AutoCAD.Geometry;
using IFCBridge.ZALRIMEX;
using IFCBridge.ZALRIMEX.MEP;
using IFCKernel;
using MEPIFCCommon.Data;
using Xunit;
using Domain = Autodesk.Aec.Building.DatabaseServices.Domain;
using PartType = Autodesk.Aec.Building.DatabaseServices.Type;

namespace MEPIFCExport.Tests
{
    public class ExportTests
    {
        /// <summary>
        /// Part ids linking the bend, the elbow and the diffuser, through their PartAuid fields, to
        /// their dictionary tables.
        /// </summary>
        const string Guid1 = "D0C7F177-0000-4000-8000-000000000001", Guid2 = "D0C7F177-0000-4000-8000-000000000002", Guid3 = "D0C7F177-0000-4000-8000-000000000003";

        /// <summary>
        /// Connected lists the handles of the objects at the other end, separated by spaces;
        /// SystemType is always Supply here.
        /// </summary>
        static string Connector(int node, string point, string direction, string profile, string system, string connected = "")
        {
            return $"<Connector NodeId=\"{node}\" Point=\"{point}\" Direction=\"{direction}\" Profile=\"{profile}\" System=\"{system}\" SystemType=\"Supply\" Connected=\"{connected}\"/>";
        }

        /// <summary>
        /// Type defaults to Decimal, context to Undefined and index to 0; the tests pass contexts
        /// such as PartAuid to give a field its role.
        /// </summary>
        static string Field(string name, string value, string type = "Decimal", string context = "Undefined", int index = 0)
        {
            return $"<Field Name=\"{name}\" Context=\"{context}\" Index=\"{index}\" Type=\"{type}\" Value=\"{value}\"/>";
        }

        static string Row(string name, string type, string value, string valueType = "Label", int index = 0)
        {
            return $"<row name=\"{name}\" index=\"{index}\" type=\"{type}\" weight=\"0\" value=\"{value}\" valuetype=\"{valueType}\"/>";
        }

        static string Dictionary(params string[] tables)
        {
            // A new file name on each call keeps the dictionaries of different tests apart.
            return Host.File("dictionary" + System.Guid.NewGuid().ToString("N") + ".xml", "<IFCDictionaryDataSet>" + string.Concat(tables) + "</IFCDictionaryDataSet>");
        }

        static string Table(string partId, params string[] rows)
        {
            // The part id is written as given: an upper-case GUID or a proxy table name.
            return $"<DictionaryDataTable partid=\"{partId}\">" + string.Concat(rows) + "</DictionaryDataTable>";
        }

        /// <summary>Exports the active drawing's MEP objects as IFCExportMEP hands them over; gives the IFC text and the command line.</summary>
        static string Export(string dictionary, out string output)
        {
            // A fresh .ifc name in the test folder, so earlier exports are never read back.
            var options = new MEPExportOptions { FileName = Path.Combine(Host.Folder, System.Guid.NewGuid().ToString("N") + ".ifc") };
            options.DictionaryFileNames.Add(dictionary);
            options.ObjectsToWrite = Host.MEPObjects();
            // Output captures whatever the export writes to the console, such as the pairing
            // message.
            output = Host.Output(() => MEPExportBridge.Export(options));
            return File.ReadAllText(options.FileName);
        }

        static int Count(string ifc, string entity)
        {
            // Matches "=ENTITY(", so only instance lines count; IFCFLOWFITTING does not match
            // IFCFLOWFITTINGTYPE because "(" must follow the name directly.
            return Regex.Matches(ifc, "=" + entity + "\\(").Count;
        }

        [Fact]
        public void Export_WritesElementsTypesDictionaryPropertiesPortsAndConnections()
        {
            // Two chains are built: air from duct 10 through bend 11 and flex 12 to diffuser 13,
            // and water from pipe 20 through elbow 21 to hose 22. Each Connected attribute names
            // the neighbouring handle.
            Host.Open(
                "<Duct Handle=\"10\" Layer=\"M-Duct\" Style=\"Duct\" Domain=\"DomainHvac\" Length=\"1000\"><Line Start=\"0,0,0\" End=\"1000,0,0\"/>" +
                Connector(1, "0,0,0", "-1,0,0", "R", "Air") + Connector(2, "1000,0,0", "1,0,0", "R", "Air", "11") + "</Duct>" +
                "<DuctFitting Handle=\"11\" Style=\"Bend\" Domain=\"DomainHvac\" PartType=\"BeEnd\" Location=\"1000,0,0\">" +
                "<Arc Center=\"1000,300,0\" Start=\"1000,0,0\" End=\"1300,300,0\"/>" +
                Connector(1, "1000,0,0", "-1,0,0", "R", "Air", "10") + Connector(2, "1300,300,0", "0,1,0", "R", "Air", "12") +
                Field("Auid", Guid1, "TextString", "PartAuid") + Field("Name", "Bend", "TextString", "PropertyRecordName") +
                Field("Model", "B90", "TextString", "PropertyRecordMakerModelInCatalog") + Field("Width", "300") + "</DuctFitting>" +
                "<DuctFlex Handle=\"12\" Style=\"Flex\" Domain=\"DomainHvac\" Location=\"1300,300,0\"><Spline Points=\"1300,300,0 1300,900,0 1300,1200,-300\"/>" +
                Connector(1, "1300,300,0", "0,-1,0", "R", "Air", "11") + Connector(2, "1300,1200,-300", "0,0,-1", "R", "Air", "13") + "</DuctFlex>" +
                "<MultiViewPart Handle=\"13\" Style=\"Diffuser\" Domain=\"DomainHvac\" PartType=\"Diffuser\" Location=\"1300,1200,-400\">" +
                Connector(1, "1300,1200,-300", "0,0,1", "R", "Air", "12") +
                Field("Auid", Guid3, "TextString", "PartAuid") + Field("Class", "Diffuser", "TextString", "GbClass") + Field("Flow", "3600") + "</MultiViewPart>" +
                "<Pipe Handle=\"20\" Style=\"Pipe\" Domain=\"DomainPiping\" Location=\"0,2000,0\" Length=\"500\"><Line Start=\"0,2000,0\" End=\"500,2000,0\"/>" +
                Connector(1, "0,2000,0", "-1,0,0", "C", "Water") + Connector(2, "500,2000,0", "1,0,0", "C", "Water", "21") + "</Pipe>" +
                "<PipeFitting Handle=\"21\" Style=\"Elbow\" Domain=\"DomainPiping\" PartType=\"PipeElbow\" Location=\"500,2000,0\">" +
                "<Arc Center=\"500,2100,0\" Start=\"500,2000,0\" End=\"600,2100,0\"/>" +
                Connector(1, "500,2000,0", "-1,0,0", "C", "Water", "20") + Connector(2, "600,2100,0", "0,1,0", "C", "Water", "22") +
                Field("Auid", Guid2, "TextString", "PartAuid") + Field("Name", "Elbow", "TextString", "kRelevant3DComponentInformation") +
                Field("Standard", "EN", "TextString", "kGeneralTechnical") + Field("NominalDiameter", "50") + "</PipeFitting>" +
                "<PipeFlex Handle=\"22\" Style=\"Hose\" Domain=\"DomainPiping\" Location=\"600,2100,0\">" +
                "<Line Start=\"600,2100,0\" End=\"600,2600,0\"/><Arc Center=\"400,2600,0\" Start=\"600,2600,0\" End=\"400,2800,0\"/>" +
                Connector(1, "600,2100,0", "0,-1,0", "C", "Water", "21") + Connector(2, "400,2800,0", "-1,0,0", "C", "Water") + "</PipeFlex>");
            // The bend, elbow and diffuser tables are keyed by their PartAuid GUIDs and hold
            // expressions over the parts' own fields.
            string dictionary = Dictionary(
                Table(Guid1, Row("PropertySetName", "PropertySetName", "ArchiCAD_Bend"), Row("BendRadius", "Property", "width * 1.5", "LengthMeasure"),
                    Row("Translation", "Translation", "[0],[0],[width / 2]")),
                Table(Guid2, Row("PropertySetName", "PropertySetName", "ArchiCAD_Elbow"), Row("Port[1].Length", "Port", "nominaldiameter / 2", "PositiveLengthMeasure", 1)),
                Table(Guid3, Row("PropertySetName", "PropertySetName", "ArchiCAD_Diffuser"), Row("AirFlow", "Property", "flow / 3600", "VolumetricFlowRateMeasure")));

            string ifc = Export(dictionary, out string output);

            Assert.StartsWith("ISO-10303-21;", ifc);
            Assert.Contains("FILE_SCHEMA(('IFC2X3'));", ifc);
            // The four segments are the duct, the flex, the pipe and the hose; the two fittings
            // are the bend and the elbow; the one terminal is the diffuser.
            Assert.Equal(4, Count(ifc, "IFCFLOWSEGMENT"));
            Assert.Equal(2, Count(ifc, "IFCFLOWFITTING"));
            Assert.Equal(1, Count(ifc, "IFCFLOWTERMINAL"));
            // Each type entity carries the object's name and ends with its predefined type; the
            // BeEnd part gives .BEND.
            Assert.Matches(@"=IFCDUCTFITTINGTYPE\(.*'Bend'.*\.BEND\.\);", ifc);
            Assert.Matches(@"=IFCPIPEFITTINGTYPE\(.*'Elbow'.*\.BEND\.\);", ifc);
            Assert.Matches(@"=IFCAIRTERMINALTYPE\(.*'Diffuser'.*\.DIFFUSER\.\);", ifc);
            // The duct flex is written as a duct segment type with predefined type
            // FLEXIBLESEGMENT.
            Assert.Matches(@"=IFCDUCTSEGMENTTYPE\(.*'Flex'.*\.FLEXIBLESEGMENT\.\);", ifc);
            Assert.Contains("'ArchiCAD_Bend'", ifc);
            // BendRadius evaluates width * 1.5 with Width 300, giving 450.
            Assert.Contains("'BendRadius',$,IFCLENGTHMEASURE(450.)", ifc);
            // AirFlow evaluates flow / 3600 with Flow 3600, giving 1.
            Assert.Contains("'AirFlow',$,IFCVOLUMETRICFLOWRATEMEASURE(1.)", ifc);
            // Port[1].Length evaluates nominaldiameter / 2 with NominalDiameter 50, giving 25.
            Assert.Contains("'Length',$,IFCPOSITIVELENGTHMEASURE(25.)", ifc);
            // The bend's location (1000,0,0) offset by its translation [0],[0],[width / 2] =
            // (0,0,150) gives (1000,0,150).
            Assert.Contains("IFCCARTESIANPOINT((1000.,0.,150.))", ifc);
            // One port per connector: two each for the duct, bend, flex, pipe, elbow and hose,
            // plus one for the diffuser, gives 13.
            Assert.Equal(13, Count(ifc, "IFCDISTRIBUTIONPORT"));
            // Pairs 10–11, 11–12, 12–13, 20–21 and 21–22 are each connected once, even though both
            // sides name each other; the open ends of the duct, pipe and hose give none.
            Assert.Equal(5, Count(ifc, "IFCRELCONNECTSPORTS"));
            Assert.Contains("Pairing ports...", output);
            Assert.EndsWith("END-ISO-10303-21;", ifc.TrimEnd());
        }

        [Fact]
        public void Export_GivesEachKindOfFittingAndPartItsIfcType()
        {
            // Each entry holds a part type, the stem of its IFC entity and its predefined type,
            // separated by spaces.
            string[] kinds =
            {
                "ReducerConical DUCTFITTING TRANSITION", "ThreeWayTee DUCTFITTING JUNCTION", "RatheredCross DUCTFITTING JUNCTION",
                "RatheredTeeSameSize DUCTFITTING JUNCTION", "Water_Softener FILTER USERDEFINED", "Boiler BOILER USERDEFINED",
                "Instantaneous_Water_Heater BOILER WATER", "Motor ELECTRICMOTOR USERDEFINED", "Pump PUMP USERDEFINED",
                "Cartridge_Pump PUMP USERDEFINED", "Non_Spring_Loaded_Damper DAMPER USERDEFINED", "Sprinkler FIRESUPPRESSIONTERMINAL SPRINKLER",
                "Floor_Drain WASTETERMINAL FLOORWASTE", "Urinal SANITARYTERMINAL URINAL", "Laundry_Tray SANITARYTERMINAL SINK",
                "Pedestal_Water_Closet SANITARYTERMINAL TOILETPAN", "Pipe_Water_Closet SANITARYTERMINAL TOILETPAN", "Wall_Water_Closet SANITARYTERMINAL TOILETPAN"
            };
            string objects = "", tables = "";
            for (int i = 0; i < kinds.Length; i++)
            {
                // Kinds marked DUCTFITTING become duct fittings and all the others become
                // multi-view parts; handles start at 30.
                string type = kinds[i].Split(' ')[0], element = kinds[i].Contains("DUCTFITTING") ? "DuctFitting" : "MultiViewPart";
                objects += $"<{element} Handle=\"{30 + i}\" Style=\"{type}\" Domain=\"DomainPiping\" PartType=\"{type}\">" +
                    Field("Class", type, "TextString", "GbClass") + Field("Name", type, "TextString", "PropertyRecordName") +
                    Field("Model", type, "TextString", "PropertyRecordMakerModelInCatalog") + $"</{element}>";
                // These objects have no PartAuid field, so each gets a proxy table for the piping
                // domain and its part type; the type's number is found by parsing its name in the
                // enum.
                tables += Table(IFCDictionaryDataSet.GenerateProxyTableName((int)Domain.DomainPiping, (int)System.Enum.Parse(typeof(PartType), type)).ToString(),
                    Row("PropertySetName", "PropertySetName", type));
            }
            Host.Open(objects);

            string ifc = Export(Dictionary(tables), out string output);

            foreach (string kind in kinds)
                Assert.Matches($@"=IFC{kind.Split(' ')[1]}TYPE\(.*'{kind.Split(' ')[0]}'.*\.{kind.Split(' ')[2]}\.\);", ifc);
            // From the list: one treatment device (the softener), three energy conversion devices
            // (the boiler, the water heater and the motor), two pumps, one damper and seven
            // terminals. The four duct fittings make up the rest of the 18.
            Assert.Equal(new[] { 1, 3, 2, 1, 7 }, new[] { "IFCFLOWTREATMENTDEVICE", "IFCENERGYCONVERSIONDEVICE", "IFCFLOWMOVINGDEVICE", "IFCFLOWCONTROLLER", "IFCFLOWTERMINAL" }.Select(e => Count(ifc, e)));
        }

        [Fact]
        public void Placement_RelativeToAnother_ResolvesToItsPlaceInTheDrawing()
        {
            // A placement with origin (x, y, 0), Z up and the X axis along (refX, refY, 0).
            IfcLocalPlacement Placement(IfcLocalPlacement relativeTo, double x, double y, double refX, double refY)
            {
                return new IfcLocalPlacement { PlacementRelTo = relativeTo, RelativePlacement = new IfcAxis2Placement3D {
                    Location = new IfcCartesianPoint(new[] { x, y, 0 }), Axis = new IfcDirection(new[] { 0, 0, 1.0 }), RefDirection = new IfcDirection(new[] { refX, refY, 0 }) } };
            }
            // The outer placement sits at (10,0,0) with X along world Y. The inner placement's
            // offset (1,0,0) therefore lands at (10,1,0), and its X axis (1,0,0) maps to world
            // (0,1,0).
            Matrix3d matrix = ZALRIMEXBridgeUtilities.resolveTransformation(Placement(Placement(null, 10, 0, 0, 1), 1, 0, 1, 0));
            Assert.Equal(new[] { 10, 1, 0.0 }, matrix.CoordinateSystem3d.Origin.ToArray());
            Assert.Equal(new[] { 0, 1, 0.0 }, matrix.CoordinateSystem3d.Xaxis.ToArray());
        }

        [Fact]
        public void Export_ImperialDrawing_WritesItsLengthUnitAsAConversionOfMetres()
        {
            // One duct in a drawing whose units are imperial feet.
            Host.Open("<Duct Handle=\"10\" Style=\"Duct\" Domain=\"DomainHvac\" Length=\"10\"><Line Start=\"0,0,0\" End=\"10,0,0\"/></Duct>",
                "UnitType=\"Imperial\" LinearUnit=\"Foot\"");
            string ifc = Export(Dictionary(), out string output);
            // The length unit is a conversion-based unit named FOOT, tied by a measure with unit
            // to 0.3048 of the metre-based unit.
            Assert.Matches(@"=IFCCONVERSIONBASEDUNIT\(#\d+,\.LENGTHUNIT\.,'FOOT',#\d+\);", ifc);
            Assert.Matches(@"=IFCMEASUREWITHUNIT\(IFCREAL\(0.3048\),#\d+\);", ifc);
            Assert.Equal(1, Count(ifc, "IFCFLOWSEGMENT"));
        }

        [Fact]
        public void Export_ProxyTable_ExportsFittingsOfItsDomainAndTypeWithABodyAndFailedExpressionsAsText()
        {
            // The bend has two faces and no PartAuid field. The piping elbow has no fields at all.
            Host.Open(
                "<DuctFitting Handle=\"11\" Style=\"Bend\" Domain=\"DomainHvac\" PartType=\"BeEnd\">" +
                "<Face Points=\"0,0,0 1,0,0 1,1,0\"/><Face Points=\"0,0,0 1,1,0 0,0,1\"/>" +
                Field("Name", "Bend", "TextString", "PropertyRecordName") + Field("Model", "B90", "TextString", "PropertyRecordMakerModelInCatalog") +
                Field("Width", "300") + "</DuctFitting>" +
                "<PipeFitting Handle=\"21\" Style=\"Elbow\" Domain=\"DomainPiping\" PartType=\"PipeElbow\"/>");
            // The proxy name for the HVAC domain and BeEnd matches the bend but not the piping
            // elbow.
            string proxy = IFCDictionaryDataSet.GenerateProxyTableName((int)Domain.DomainHvac, (int)PartType.BeEnd).ToString();
            // Neither property evaluates: "width width" does not parse, and FOO is an unknown
            // function.
            string dictionary = Dictionary(Table(proxy, Row("PropertySetName", "PropertySetName", "Proxy"),
                Row("Unparsed", "Property", "width width", "LengthMeasure"), Row("Unknown", "Property", "FOO(width)", "LengthMeasure")));

            string ifc = Export(dictionary, out string output);

            // Only the bend, which its proxy table matches, is written as a fitting.
            Assert.Equal(1, Count(ifc, "IFCFLOWFITTING"));
            // The bend's body is one faceted BRep with one face per Face element.
            Assert.Equal(1, Count(ifc, "IFCFACETEDBREP"));
            Assert.Equal(2, Count(ifc, "IFCFACE"));
            // Expressions that fail are written as their own text in an IFCLABEL instead of the
            // declared length measure.
            Assert.Contains("'Unparsed',$,IFCLABEL('width width')", ifc);
            Assert.Contains("'Unknown',$,IFCLABEL('FOO(width)')", ifc);
        }

        [Fact]
        public void Export_CurveConnector_GivesAPortForEachObjectConnectedAlongIt()
        {
            // Duct 10 has two curve connectors along its length. The one at 500 connects to ducts
            // 20 and 21; the one at 700 connects to nothing.
            Host.Open(
                "<Duct Handle=\"10\" Style=\"Duct\" Domain=\"DomainHvac\" Length=\"1000\"><Line Start=\"0,0,0\" End=\"1000,0,0\"/>" +
                "<Connector NodeId=\"-1\" Point=\"500,0,0\" Profile=\"R\" CurveConnector=\"true\" Connected=\"20 21\"/>" +
                "<Connector NodeId=\"-2\" Point=\"700,0,0\" Profile=\"R\" CurveConnector=\"true\"/></Duct>" +
                "<Duct Handle=\"20\" Style=\"Duct\" Domain=\"DomainHvac\" Location=\"500,0,0\" ZDir=\"0,1,0\" Length=\"500\"><Line Start=\"500,0,0\" End=\"500,0,500\"/>" +
                Connector(1, "500,0,0", "0,0,-1", "R", "Air", "10") + "</Duct>" +
                "<Duct Handle=\"21\" Style=\"Duct\" Domain=\"DomainHvac\" Location=\"500,0,0\" ZDir=\"0,1,0\" Length=\"500\"><Line Start=\"500,0,0\" End=\"500,0,-500\"/>" +
                Connector(1, "500,0,0", "0,0,1", "R", "Air", "10") + "</Duct>");
            string ifc = Export(Dictionary(), out string output);
            // Duct 10 gets one port per object connected at 500, and each branch gets its own
            // port, making four; the unconnected curve connector adds none.
            Assert.Equal(4, Count(ifc, "IFCDISTRIBUTIONPORT"));
            Assert.Equal(2, Count(ifc, "IFCRELCONNECTSPORTS"));
        }

        [Fact]
        public void Export_WithNothingExportable_SaysSoAndStillWritesACompleteFile()
        {
            // A lone elbow with an empty dictionary gives nothing to export.
            Host.Open("<PipeFitting Handle=\"21\" Style=\"Elbow\" Domain=\"DomainPiping\" PartType=\"PipeElbow\"/>");
            string ifc = Export(Dictionary(), out string output);
            Assert.Contains("\n** There is no exportable MEP object in the drawing!", output);
            Assert.Equal(1, Count(ifc, "IFCPROJECT"));
            // The containment relation is still written, with an empty list of elements.
            Assert.Matches(@"=IFCRELCONTAINEDINSPATIALSTRUCTURE\(.*,\(\),#\d+\);", ifc);
            Assert.EndsWith("END-ISO-10303-21;", ifc.TrimEnd());
        }
    }
}
