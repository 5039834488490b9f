/*
 * Imports facility objects, and links between their nodes, from an Excel workbook into the active
 * model. Execute asks for a .xlsx file, opens it read-only through Excel interop, and sorts its
 * worksheets by name prefix into object, link and vertex lists. Inside one BulkUpdate call it
 * first creates objects row by row from every object sheet, then creates links. Because of that
 * order, a link sheet can join objects made from the same workbook. Skips, failures and counts go
 * into one list that is shown in a single message box at the end, while a status window shows
 * progress. GenerateFacilityNode and FacilityNode split the "Object.Node" text that link sheets
 * use.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;
using SimioAPI;
using SimioAPI.Extensions;
using Excel = Microsoft.Office.Interop.Excel;
using System.Text.RegularExpressions;

namespace ImportObjectsAndLinksFromSpreadsheetAddIn
{
    public partial class ImportObjectsAndLinksFromSpreadsheetAddIn : IDesignAddIn
    {
        #region IDesignAddIn Members

        public string Name
        {
            get { return "Load objects and links from an external spreadsheet"; }
        }
        public string Description
        {
            get { return "This addin loads objects and links into a model from an external spreadsheet"; }
        }

        public System.Drawing.Image Icon
        {
            get { return Properties.Resources.Icon; }
        }

        /// <summary>
        /// Stops early with a message when there is no active model or when the file dialog is
        /// cancelled. Once the workbook is open, it also stops if no object or link sheet
        /// qualifies, and in that case it closes the workbook and Excel before returning.
        /// </summary>
        public void Execute(IDesignContext context)
        {
            if (context.ActiveModel == null)
            {
                MessageBox.Show("You must have an active model to run this add-in.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            OpenFileDialog dlg = new OpenFileDialog();
            // Only .xlsx files are offered, so the workbook is always opened through the Excel
            // interop below.
            dlg.Filter = "Excel Files(*.xlsx)|*.xlsx";
            if (dlg.ShowDialog() == DialogResult.Cancel)
            {
                MessageBox.Show("Canceled by user.", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            //Indicates whether vertex data is imported
            bool importVertices = true;

            // Use status window for progress
            StatusWindow statWin = new StatusWindow("Importing From Excel Spreadsheet");
            statWin.Show();
            // Progress is set to 25, 50 and 100 at fixed points, not in proportion to the rows
            // processed.
            statWin.UpdateProgress(25);

            // Create a new instance of Excel (do not make it visible)
            var excelApp = new Excel.Application();

            // Open the workbook
            Excel._Workbook wb = excelApp.Workbooks.Open(dlg.FileName, 0, true, 5, "", "", true, Excel.XlPlatform.xlWindows, "\t", false, false, 0, true, 1, 0);

            // This is a list of log message that get displayed after the import
            var logMessages = new List<string>();

            //Temporary lists to assign sheets to objects and links
            var objectsWorksheets = new List<Excel.Worksheet>(); //List of Worksheets with facility objects
            var linksWorksheets = new List<Excel.Worksheet>(); //List of Worksheets with facility links
            var verticesWorksheets = new List<Excel.Worksheet>(); //List of Worksheets with facility vertices

            // Sorts sheets by a case-sensitive name prefix: "Objects" (7 characters), "Links" (5)
            // or "Vertices" (8). For example, "Objects_Hall" is an object sheet, "LinksMain" is a
            // link sheet, "Data" is dropped for being short, and "Nodes1" matches nothing and is
            // ignored.
            foreach (Excel.Worksheet sheet in wb.Worksheets)
            {
                // No prefix is shorter than five characters, and this guard also keeps the
                // Substring(0, 5) call below in range.
                if (sheet.Name.Length < 5)
                    continue;

                // A sheet whose used cells end in row 1 has no header row and is dropped too.
                if (sheet.Cells.SpecialCells(Excel.XlCellType.xlCellTypeLastCell, Type.Missing).Row < 2)
                    continue;

                //The sheet is determined to be an object sheet by looking at the sheet name.
                if (sheet.Name.Length >= 7)
                    if (String.Compare(sheet.Name.Substring(0, 7), "Objects") == 0)
                    {
                        objectsWorksheets.Add(sheet);
                        continue;
                    }

                //The sheet is determined to be a link sheet by looking at the sheet name.
                if (String.Compare(sheet.Name.Substring(0, 5), "Links") == 0)
                {
                    linksWorksheets.Add(sheet);
                    continue;
                }
                //The sheet is determined to contain vertex information by looking at the sheet name.
                if (sheet.Name.Length >= 8 && String.Compare(sheet.Name.Substring(0, 8), "Vertices") == 0)
                {
                    verticesWorksheets.Add(sheet);
                    continue;
                }
            }

            // Vertex sheets alone do not justify an import. The workbook is already open at this
            // point, so it and Excel are closed before returning.
            if (objectsWorksheets.Count + linksWorksheets.Count == 0)
            {
                MessageBox.Show("Workbook contains no valid object or link worksheets.", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Information);
                statWin.Close();
                wb.Close(false);
                excelApp.Quit();
                return;
            }

            statWin.UpdateProgress(50);

            //Create IntelligentObjects from worksheets with an Object Type column assigned

            IIntelligentObjects intellObjects = context.ActiveModel.Facility.IntelligentObjects;

            var elements = context.ActiveModel.Elements;

            // Every model edit below runs inside this one callback. All object sheets are finished
            // before any link sheet is read, so links can reach nodes of objects created in the
            // same run.
            context.ActiveModel.BulkUpdate(m =>
            {
                #region IntelligentObjects
                //Itterates through sheets containing Intelligent Objects
                foreach (Excel.Worksheet sheet in objectsWorksheets)
                {
                    //Indicates the number of Intelligent Objects that are created on a sheet
                    int objectsCreated = 0;

                    // The sheet's last used cell bounds the range read, so trailing empty rows and
                    // columns are never visited.
                    Excel.Range last = sheet.Cells.SpecialCells(Excel.XlCellType.xlCellTypeLastCell, Type.Missing);
                    Excel.Range range = sheet.get_Range("A1", last);

                    // Value2 of a multi-cell range is a 1-based array, so values[r, c] is the cell
                    // at Excel row r and column c; for example, values[2, 3] is C2. Headers sit in
                    // row 2, data starts at row 3, and row 1 is never read.
                    object[,] values = (object[,])range.Value2;

                    //Determine the position of columns
                    int titleRow = 2; //Row in Excel where Titles for each object are stored
                    int typeCollumn = 0; //Column containing object types
                    int xCollumn = 0; //Column containing object position
                    int yCollumn = 0;
                    int zCollumn = 0;
                    //Columns for Properties
                    int nameCollumn = 0;
                    int nodesCollumn = 0;
                    int sizeXCollumn = 0;
                    int sizeYCollumn = 0;
                    int sizeZCollumn = 0;
                    int rotationCollumn = 0;
                    int soloCollumn = 0;
                    int groupQtyCollumn = 0;
                    int shapeCollumn = 0;

                    // Headers are trimmed and have their spaces removed, then matched by exact
                    // case, so "Position X" counts as PositionX but "positionx" does not. A column
                    // index of 0 means the header was not found, since real columns start at 1.
                    for (int c = 1; c <= range.Columns.Count; c++)
                    {
                        if (values[titleRow, c] == null)
                            continue;

                        string headerVal = values[titleRow, c].ToString().Trim().Replace(" ","");

                        switch (headerVal)
                        {
                            case "ObjectType":
                                typeCollumn = c;
                                break;
                            // NodeType and NodeLabel fill the same slot, and whichever appears
                            // first from left to right wins; Name also keeps its first column.
                            // Every other header keeps its last occurrence.
                            case "NodeType":
                                if(nodesCollumn == 0)
                                    nodesCollumn = c;
                                break;
                            case "PositionX":
                                xCollumn = c;
                                break;
                            case "PositionY":
                                yCollumn = c;
                                break;
                            case "PositionZ":
                                zCollumn = c;
                                break;
                            case "Name":
                                if(nameCollumn == 0)
                                    nameCollumn = c;
                                break;
                            case "NodeLabel":
                                if (nodesCollumn == 0)
                                    nodesCollumn = c;
                                break;
                            case "SizeX":
                                sizeXCollumn = c;
                                break;
                            case "SizeY":
                                sizeYCollumn = c;
                                break;
                            case "SizeZ":
                                sizeZCollumn = c;
                                break;
                            case "Rotation":
                                rotationCollumn = c;
                                break;
                            case "Solo":
                                soloCollumn = c;
                                break;
                            case "GroupQty":
                                groupQtyCollumn = c;
                                break;
                            case "Shape":
                                shapeCollumn = c;
                                break;
                        }
                    }
               
                    // An object type column and both X and Y columns are required for the sheet; a
                    // Z column is optional.
                    if (typeCollumn == 0)
                    {
                        logMessages.Add("Sheet " + sheet.Name + " does not list object types. Skipping...");
                        continue;
                    }
                    else if (xCollumn == 0 || yCollumn == 0)
                    {
                        logMessages.Add("Sheet " + sheet.Name + " does not assign node position. Skipping...");
                        continue;
                    }

                    //Row in Excel where Object properties start
                    int startRow = titleRow + 1;

                    // Runs from row 3 to the last used row. A row with an empty type cell is
                    // skipped without any log entry.
                    for (int row = startRow; row <= range.Rows.Count; row++)
                    {
                        if (values[row, typeCollumn] == null)
                            continue;

                        string objType = values[row, typeCollumn].ToString().Trim();

                        // The type text is checked with Contains before AddFacilityObject is asked
                        // to create it; an unknown type is logged and creates nothing.
                        if (!intellObjects.Contains(objType))
                        {
                            logMessages.Add("Object type " + objType + " does not exist in the active model (Skipped)");
                            continue;
                        }

                        if (values[row, xCollumn] == null || values[row, yCollumn] == null)
                        {
                            logMessages.Add("Object " + objType + " in row " + row + " of sheet " + sheet.Name + " has no position (Skipped)");
                            continue;
                        }

                        // objectsCreated counts only rows that reach this point, which are the
                        // rows with a known type and both position cells filled.
                        IIntelligentObject obj = intellObjects.AddFacilityObject(objType);

                        objectsCreated++;

                        //Writing values from spreadsheet to the object as properties.
                        //Properties beginnging with the name "State" are serialized as intial state.
                        //Any properties that do not exist in the object are skipped.
                        for (int col = 1; col <= range.Columns.Count; col++)
                        {
                            // Every non-empty header and cell pair is tried as a property,
                            // including the type and position columns. Any header the new object
                            // has no property for is logged once for each row.
                            if (values[titleRow, col] == null || values[row, col] == null)
                                continue;

                            string propName = values[titleRow, col].ToString().Trim().Replace(" ", "");
                            string propValue = values[row, col].ToString().Trim();
                            IProperty objectProperty = obj.Properties.GetProperty(propName);

                            if (objectProperty == null)
                            {
                                logMessages.Add("Couldn't find: " + propName + " -- skipping");
                                continue;
                            }


                            // A column whose header starts with "State" is written to the matching
                            // "<name>Initial" property, not to itself. A cell whose text is
                            // "initial state" (any case), or a column without a writable
                            // "<name>Initial" property, falls through to the plain property instead.
                            if (propName.StartsWith("State") && propValue.ToLower() != "initial state" && obj.Properties.GetProperty(propName + "Initial")?.IsReadOnly == false)
                                obj.Properties.SetPropertyValue(propName + "Initial", propValue);
                            else if (!objectProperty.IsReadOnly)
                                obj.Properties.SetPropertyValue(propName, propValue);
                        }

                        // importVertices is always true here, so every created object gets its
                        // Center and node values set.
                        if (importVertices)
                        {
                            //Assigning X, Y and Z coords to object's facility node
                            string X = values[row, xCollumn].ToString();
                            string Y = values[row, yCollumn].ToString();
                            string Z = "0";
                            string facilityNode = "FacilityNode";
                            // Center is built in three writes, and each write appends to the value
                            // read back from Center, aiming at the text "X,Y,Z". For example, X
                            // 10, Y 5 and no Z cell should end as "10,5,0". Both column checks
                            // hold, since the sheet was skipped earlier without X and Y columns.
                            if (xCollumn > 0)
                                obj.Properties.SetPropertyValue("Center", X + ",");

                            if (yCollumn > 0)
                                obj.Properties.SetPropertyValue("Center", obj.Properties.GetPropertyValue("Center") + Y);

                            // Z stays "0" when there is no PositionZ column or when the cell is
                            // empty.
                            if (zCollumn > 0 && values[row, zCollumn] != null)
                            {
                                Z = values[row, zCollumn].ToString();
                            }
                            obj.Properties.SetPropertyValue("Center", obj.Properties.GetPropertyValue("Center") + "," + Z);

                            string nodesValues = null;
                            // An empty cell in the node column adds no nodes for this row.
                            if (nodesCollumn > 0) //If there are nodes that need to be created
                                nodesValues = values[row, nodesCollumn]?.ToString();


                            string[] nodesName = null;
                            // The node cell is split on commas. "Out1,Label1" writes "Label1,Out1"
                            // to Nodes, and a single item "Out1" writes "FacilityNode,Out1". Any
                            // items after the second are ignored.
                            if (nodesValues != null)
                                nodesName = nodesValues.Split(',');

                            string propNameNodes = "Nodes";

                            if (nodesName != null)
                            {
                                string labelNode = facilityNode;
                                if (nodesName.Length > 1)
                                    labelNode = nodesName[1];

                                string nodeName = nodesName[0];

                                //Add the extra nodes to the property
                                obj.Properties.SetPropertyValue(propNameNodes, labelNode + "," + nodeName);
                            }
                        }
                    }

                    //Write optional properties Size, Rotation etc. if they exist in the spreadsheet
                    if (sizeXCollumn > 0 && nameCollumn > 0)
                    {
                        // Each optional column gets its own pass over all rows, run after every
                        // row of the sheet has been created. Objects are found by the trimmed Name
                        // cell with TryGetValue, so a Name column is required. Any object with
                        // that name is updated, including one not made from this row, such as when
                        // the row's type was unknown.
                        for (int row = startRow; row <= range.Rows.Count; row++)
                        {
                            if (values[row, typeCollumn] == null || values[row, nameCollumn] == null || values[row, sizeXCollumn] == null)
                                continue;

                            string Name = values[row, nameCollumn].ToString().Trim();

                            IIntelligentObject selectedObject;
                            if (!intellObjects.TryGetValue(Name, out selectedObject))
                                continue;
                            string sizeX = values[row, sizeXCollumn].ToString();

                            // Writability is judged on the Size property, and then the SizeX
                            // component is written.
                            if (selectedObject.Properties.GetProperty("Size")?.IsReadOnly == false)
                                selectedObject.Properties.SetPropertyValue("SizeX", sizeX);
                        }
                    }

                    // Same pass for the SizeY component; rows without a Y size cell are skipped.
                    if (sizeYCollumn > 0 && nameCollumn > 0)
                    {
                        for (int row = startRow; row <= range.Rows.Count; row++)
                        {
                            if (values[row, typeCollumn] == null || values[row, nameCollumn] == null || values[row, sizeYCollumn] == null)
                                continue;

                            string Name = values[row, nameCollumn].ToString().Trim();
                            IIntelligentObject selectedObject;
                            if (!intellObjects.TryGetValue(Name, out selectedObject))
                                continue;
                            string sizeY = values[row, sizeYCollumn].ToString();

                            if (selectedObject.Properties.GetProperty("Size")?.IsReadOnly == false)
                                selectedObject.Properties.SetPropertyValue("SizeY", sizeY);
                        }
                    }

                    // Same pass for the SizeZ component; rows without a Z size cell are skipped.
                    if (sizeZCollumn > 0 && nameCollumn > 0)
                    {
                        for (int row = startRow; row <= range.Rows.Count; row++)
                        {
                            if (values[row, typeCollumn] == null || values[row, nameCollumn] == null || values[row, sizeZCollumn] == null)
                                continue;

                            string Name = values[row, nameCollumn].ToString().Trim();
                            IIntelligentObject selectedObject;
                            if (!intellObjects.TryGetValue(Name, out selectedObject))
                                continue;
                            string sizeZ = values[row, sizeZCollumn].ToString();

                            if (selectedObject.Properties.GetProperty("Size")?.IsReadOnly == false)
                                selectedObject.Properties.SetPropertyValue("SizeZ", sizeZ);
                        }
                    }
                    // Writes Rotation only when the object has that property and it is writable;
                    // otherwise the row is passed over without a log entry.
                    if (rotationCollumn > 0 && nameCollumn > 0)
                    {
                        for (int row = startRow; row <= range.Rows.Count; row++)
                        {
                            if (values[row,typeCollumn] == null || values[row, nameCollumn] == null || values[row, rotationCollumn] == null)
                                continue;

                            string Name = values[row, nameCollumn].ToString().Trim();
                            IIntelligentObject selectedObject;
                            if (!intellObjects.TryGetValue(Name, out selectedObject))
                                continue;
                            string rotation = values[row, rotationCollumn].ToString();
                            

                            if(selectedObject.Properties.GetProperty("Rotation")?.IsReadOnly == false)
                                selectedObject.Properties.SetPropertyValue("Rotation", rotation);
                        }
                    }

                    // Same pass for Solo, again writing only to an existing, writable property.
                    if (soloCollumn > 0 && nameCollumn > 0)
                    {
                        for (int row = startRow; row <= range.Rows.Count; row++)
                        {
                            if (values[row, typeCollumn] == null || values[row, nameCollumn] == null || values[row, soloCollumn] == null)
                                continue;

                            string Name = values[row, nameCollumn].ToString().Trim();
                            IIntelligentObject selectedObject;
                            if (!intellObjects.TryGetValue(Name, out selectedObject))
                                continue;
                            string solo = values[row, soloCollumn].ToString();
                            

                            if (selectedObject.Properties.GetProperty("Solo")?.IsReadOnly == false)
                                selectedObject.Properties.SetPropertyValue("Solo", solo);
                        }
                    }

                    // The GroupQty header is written to the property named GroupQuantity, not to a
                    // property matching the header.
                    if (groupQtyCollumn > 0 && nameCollumn > 0)
                    {
                        for (int row = startRow; row <= range.Rows.Count; row++)
                        {
                            if (values[row, typeCollumn] == null || values[row, nameCollumn] == null || values[row, groupQtyCollumn] == null)
                                continue;

                            string Name = values[row, nameCollumn].ToString().Trim();
                            IIntelligentObject selectedObject;
                            if (!intellObjects.TryGetValue(Name, out selectedObject))
                                continue;
                            string groupQty = values[row, groupQtyCollumn].ToString();

                            if (selectedObject.Properties.GetProperty("GroupQuantity")?.IsReadOnly == false)
                                selectedObject.Properties.SetPropertyValue("GroupQuantity", groupQty);
                        }
                    }

                    // Same pass for Shape, again writing only to an existing, writable property.
                    if (shapeCollumn > 0 && nameCollumn > 0)
                    {
                        for (int row = startRow; row <= range.Rows.Count; row++)
                        {
                            if (values[row, typeCollumn] == null || values[row, nameCollumn] == null || values[row, shapeCollumn] == null)
                                continue;

                            string Name = values[row, nameCollumn].ToString().Trim();
                            IIntelligentObject selectedObject;
                            if (!intellObjects.TryGetValue(Name, out selectedObject))
                                continue;
                            string shape = values[row, shapeCollumn].ToString();

                            if (selectedObject.Properties.GetProperty("Shape")?.IsReadOnly == false)
                                selectedObject.Properties.SetPropertyValue("Shape", shape);
                        }
                    }

                    // Reports only the rows that created objects; updates from the optional passes
                    // are not counted.
                    logMessages.Add(System.String.Format("Loaded {0} objects from Worksheet: {1}", objectsCreated.ToString(), sheet.Name)); //Log message
                }
                #endregion

                #region FacilityLinks

                // countLinks counts newly created links and also rows that matched something
                // already in the model.
                int countLinks = 0;
                int countVerticies = 0;

                foreach (Excel.Worksheet sheet in linksWorksheets)
                {
                    Excel.Range last = sheet.Cells.SpecialCells(Excel.XlCellType.xlCellTypeLastCell, Type.Missing);
                    Excel.Range range = sheet.get_Range("A1", last);

                    // Link sheets use the same layout as object sheets: headers in row 2 and data
                    // from row 3.
                    object[,] values = (object[,])range.Value2;


                    //Determine the collumns for link's type, nodes, dislay type and length 
                    int titleRow = 2; 
                    int typeCollumn = 0; 
                    int toNodeCollumn = 0; 
                    int fromNodeCollumn = 0;
                    int displayTypeCollumn = 0; 
                    int lengthCollumn = 0;
                    int nameCollumn = 0;
                    // For link headers, the last occurrence of each name wins, including Name.
                    for (int c = 1; c <= range.Columns.Count; c++)
                    {
                        if (values[titleRow, c] == null)
                            continue;

                        string headerVal = values[titleRow, c].ToString().Trim().Replace(" ", "");

                        switch (headerVal)
                        {
                            case "LinkType":
                                typeCollumn = c;
                                break;
                            case "FromNode":
                                fromNodeCollumn = c;
                                break;
                            case "ToNode":
                                toNodeCollumn = c;
                                break;
                            case "DisplayType":
                                displayTypeCollumn = c;
                                break;
                            case "Length":
                                lengthCollumn = c;
                                break;
                            case "Name":
                                nameCollumn = c;
                                break;
                        }
                    }

                    // LinkType, Name, FromNode and ToNode are all required, and a missing one
                    // skips the whole sheet. Length and DisplayType are optional.
                    if (typeCollumn == 0)
                    {
                        logMessages.Add("Sheet " + sheet.Name + " does not list node types. Skipping...");
                        continue;
                    }
                    if (nameCollumn == 0)
                    {
                        logMessages.Add("Sheet " + sheet.Name + " does not list node names. Skipping...");
                        continue;
                    }
                    else if (fromNodeCollumn == 0 || toNodeCollumn == 0)
                    {
                        logMessages.Add("Sheet " + sheet.Name + " does not assign from node and to node position. Skipping...");
                        continue;
                    }

                    //Row in Excel where Object properties start
                    int startRow = titleRow + 1;
                    
                    var elementsForStates = new List<IElement>();
                    var objectsForStates = new List<IIntelligentObject>();
                    var sourceObject = new List<IIntelligentObject>();

                    for (int row = startRow; row <= range.Rows.Count; row++)
                    {
                        if (values[row, typeCollumn] == null)
                            continue;

                        String nameForCheck = "";

                        // An empty Name cell interpolates to an empty string.
                        nameForCheck = $"{values[row, nameCollumn]}";
                        // A row whose Name equals an existing element's name counts as a link, and
                        // no link is created for it.
                        if (elements.Contains(nameForCheck))
                        {
                            IElement x;
                            if (elements.TryGetValue(nameForCheck, out x))
                                elementsForStates.Add(x);

                            sourceObject.Add(null);
                            elementsForStates.Add(null);
                            objectsForStates.Add(null);
                            countLinks++;
                            continue;
                        }

                        // The second duplicate test joins the two node cells with an underscore.
                        // For example, "Src1.Output" and "Srv1.Input" give
                        // "Src1.Output_Srv1.Input", and if an intelligent object already has that
                        // name the row is counted and skipped.
                        nameForCheck = $"{values[row, fromNodeCollumn]}_{values[row, toNodeCollumn]}";

                        if (intellObjects.Contains(nameForCheck))
                        {
                            IIntelligentObject x;
                            if (intellObjects.TryGetValue(nameForCheck, out x))
                                objectsForStates.Add(x);

                            sourceObject.Add(null);
                            elementsForStates.Add(null);
                            elementsForStates.Add(null);
                            countLinks++;
                            continue;
                        }

                        sourceObject.Add(null);

                        string linkType = values[row, typeCollumn].ToString();
                        objectsForStates.Add(null);

                        // Returns null when the cell text has no dot; the row is then logged and
                        // no link is made.
                        FacilityNode fromNode = GenerateFacilityNode($"{values[row, fromNodeCollumn]}");
                        if (fromNode == null)
                        {
                            logMessages.Add("Invalid format in spreadsheet for FromNode, skipping link creation: " + values[row, fromNodeCollumn]);
                            continue;
                        }
                        FacilityNode toNode = GenerateFacilityNode($"{values[row, toNodeCollumn]}");
                        if (toNode == null)
                        {
                            logMessages.Add("Invalid format in spreadsheet for ToNode, skipping link creation: " + values[row, toNodeCollumn]);
                            continue;
                        }

                        // The text before the last dot must name an object that already exists,
                        // such as one created by the object pass above.
                        if (!intellObjects.Contains(fromNode.NodeName)) //NodeName is the name of the object
                        {
                            logMessages.Add("Object " + fromNode.NodeName + " does not exist in model. Skipping link creation: " + values[row, fromNodeCollumn]);
                            continue;
                        }
                        else if (!intellObjects.Contains(toNode.NodeName))
                        {
                            logMessages.Add("Object " + toNode.NodeName + " does not exist in model. Skipping link creation: " + values[row, toNodeCollumn]);
                            continue;
                        }


                        IIntelligentObject obj;

                        // The Contains checks above ensure that obj is found here. The same
                        // variable is reused for the target object further down.
                        intellObjects.TryGetValue(fromNode.NodeName, out obj);

                        // Looks up the node by its label on the owning object; a missing node is
                        // logged and skips the row.
                        IObjectNode fromObjectNode = obj.Nodes.GetObjectNode(fromNode.NodeLabel);
                        if(fromObjectNode == null)
                        {
                            logMessages.Add(obj.ToString() + " does not have a \"" + fromNode.NodeLabel + "\" node. Skipping...");
                            continue;
                        }

                        intellObjects.TryGetValue(toNode.NodeName, out obj);

                        IObjectNode toObjectNode = obj.Nodes.GetObjectNode(toNode.NodeLabel);
                        if (toObjectNode == null)
                        {
                            logMessages.Add(obj.ToString() + " does not have a \"" + toNode.NodeLabel + "\" node. Skipping...");
                            continue;
                        }

                        // Created through the callback's model m, between the two nodes that were
                        // resolved.
                        var link = m.Facility.Links.CreateLink(linkType, fromObjectNode, toObjectNode);

                        if (lengthCollumn > 0)
                        {
                            // Parsed with the current culture and written back through
                            // number.ToString(), so "12.50" becomes "12.5". Text that does not
                            // parse is logged, and the link is kept without a Length being set.
                            bool lengthSuccess = Double.TryParse($"{values[row, lengthCollumn]}", out double number);
                            if (lengthSuccess)
                                link.Properties.SetPropertyValue("Length", number.ToString());
                            else
                                logMessages.Add("Failed to set link length to: " + values[row, lengthCollumn]);
                        }
                        if (displayTypeCollumn > 0)
                        {
                            //Set the display type
                            link.Properties.SetPropertyValue("DisplayType", $"{values[row, displayTypeCollumn]}");
                            // After the set, the value is read back and compared as text with the
                            // cell. Any difference is logged, but the link is kept.
                            if (link.Properties.GetPropertyValue("DisplayType").ToString() != $"{values[row, displayTypeCollumn]}")
                                logMessages.Add("Failed to set link display type to: " + values[row, displayTypeCollumn]);
                        }
                        countLinks++;
                    }
                }

                if (importVertices)
                {
                    foreach (Excel.Worksheet sheet in verticesWorksheets)
                    {
                        Excel.Range last = sheet.Cells.SpecialCells(Excel.XlCellType.xlCellTypeLastCell, Type.Missing);
                        Excel.Range range = sheet.get_Range("A1", last);

                        object[,] values = (object[,])range.Value2;

                        int titleRow = 2;
                        // Counts the rows from 3 to the last used row; no cell values are read
                        // here.
                        for (int row = titleRow + 1; row <= range.Rows.Count; row++)
                        {
                            countVerticies++;
                        }
                    }
                }

                // The total combines links created here with rows matched to existing elements or
                // objects.
                logMessages.Add(System.String.Format("Loaded {0} Links", countLinks.ToString())); //Log message

                #endregion

            });

            // Runs only after BulkUpdate returns, so the workbook stays open for the whole model
            // update.
            wb.Close(false);
            excelApp.Quit();

            statWin.UpdateProgress(100);

            // All messages are joined into one text, one per line, and shown before the status
            // window is closed.
            string message = string.Join(Environment.NewLine, logMessages.ToArray());
            MessageBox.Show(message, typeof(ImportObjectsAndLinksFromSpreadsheetAddIn).Name, MessageBoxButtons.OK, MessageBoxIcon.Information);
            statWin.Close();
        }

        /// <summary>
        /// Create a FacilityNode from a string containing the "NodeName.NodeLabel" format
        /// </summary>
        private static FacilityNode GenerateFacilityNode(string inputValue)
        {
            // Both groups are greedy, so NodeName takes everything up to the last dot.
            // "Src1.Output" splits into "Src1" and "Output", and "A.B.C" splits into "A.B" and
            // "C". Text with no dot fails to match and yields null, while a lone "." gives two
            // empty parts.
            Regex reg = new Regex(@"(?<NodeName>.*)(\.)(?<NodeLabel>.*)");
            Match m = reg.Match(inputValue);
            if (!m.Success)
                return null;
            return new FacilityNode() { NodeName = m.Result("${NodeName}"), NodeLabel = m.Result("${NodeLabel}") };
        }

        /// <summary>
        /// Holds the two halves of a link endpoint: NodeName is looked up as an intelligent object,
        /// and NodeLabel is looked up as a node on that object.
        /// </summary>
        private class FacilityNode
        {
            public string NodeName { get; set; }
            public string NodeLabel { get; set; }
        }
        #endregion

    }
}
