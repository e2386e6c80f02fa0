/*
 * Loads one project's floors, rooms, device placements and their stored settings from SQLite
 * tables, then lays them out top to bottom on A4 pages. The layout is built from PdfTemplate
 * blocks: a room header, a device header, a parameter block heading, and one template for each
 * stored input. The private getters below build these blocks, and a type switch set up once in the
 * private constructor picks the getter for each input kind. generatePDF keeps a vertical cursor
 * and adds a new page whenever the next block's height would run past the page's client height. A
 * bracket line on the left joins each device header to its parameter block. The finished document
 * is saved to a memory stream, handed to the platform's IStoreFile service, and its file name is
 * returned.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using BridgeApp.BLE.IR.ControlElements;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using System.IO;
using Syncfusion.Drawing;
using BridgeApp.Model;
using BridgeApp.Model.RelationModel;
using System.Reflection;
using BridgeApp.BLE.IR.ControlElements.SceneEditor;
using BridgeApp.Database;
using SQLite;
using BridgeApp.Utils;
using System.Linq;
using System.Threading.Tasks;
using BridgeApp.Service;
using BridgeApp.Resources.Values.Remotes;
using Device = BridgeApp.Model.Device;
using Color = Syncfusion.Drawing.Color;

namespace BridgeApp.PDFExport
{
    /// <summary>
    /// Reached only through Instance. All template getters create fresh fonts and templates on each
    /// call, so the only state kept between exports is the input switch.
    /// </summary>
    class PDFExportGenerator
    {
        /// <summary>
        /// Created on the first read of Instance and reused for every later export.
        /// </summary>
        static PDFExportGenerator instance;

        /// <summary>
        /// Manifest resource name of the embedded TrueType font. It must match the resource name in
        /// the App assembly exactly, or GetManifestResourceStream returns null.
        /// </summary>
        const string OswaldRegular = "BridgeApp.Resources.Fonts.Oswald.Oswald-Regular.ttf";
        /// <summary>
        /// Gap in points between a label and its value. It is also the length of the bracket ticks,
        /// the padding under parameter rows, and the 10 that is subtracted from 140 to get the wrap
        /// width for labels.
        /// </summary>
        const float titleSpace = 10;

        /// <summary>
        /// Maps a control element's runtime type to a lambda that returns its PdfTemplate. A null
        /// result means the input takes no space in the report.
        /// </summary>
        private InputTypeSwitchPDF _inputSwitch;

        /// <summary>
        /// Most cases below follow one pattern. GetSelected yields pairs in which Item1 is an
        /// optional channel and Item2 is the value cell. Each pair becomes a heading/content tuple
        /// for getParameterTemplate, which draws a channel row only when the heading is non-null
        /// and a value row only when the content is non-null.
        /// </summary>
        private PDFExportGenerator()
        {
            _inputSwitch = new InputTypeSwitchPDF()
                .Case((CommandSliderInput t) =>
                {
                    // Channel-less pairs give a null heading through ?., so the template shows
                    // just the value row for them.
                    var cells = t.GetSelected();

                    // ResourceManager.GetString returns null for a key it does not know, so the
                    // name is guarded with ?? "" before it is drawn.
                    String name = Resources.Values.Remotes.RemoteStrings.ResourceManager.GetString(t.commandName);
                    var values = new List<Tuple<String, String>>();
                    foreach (var cell in cells)
                    {
                        String heading = cell.Item1?.description;
                        // The cell's description is a resource key. If the lookup fails, content
                        // is null and getParameterTemplate leaves out that value row.
                        String content = Resources.Values.Remotes.RemoteStrings.ResourceManager.GetString(cell.Item2.description);
                        values.Add(new Tuple<String, String>(heading, content));
                    }
                    return getParameterTemplate(name ?? "", values);
                })
                .Case((IntValueSliderInput t) =>
                {
                    var cells = t.GetSelected();

                    String name = Resources.Values.Remotes.RemoteStrings.ResourceManager.GetString(t.commandName);
                    var values = new List<Tuple<String, String>>();
                    foreach (var cell in cells)
                    {
                        String heading = cell.Item1?.description;
                        // A slider with a conversion formats the raw range.def through it. Without
                        // one, the number is printed as it is.
                        String content = t._conversion != null ?
                            t._conversion.convertedValueToString(cell.Item2.range.def) :
                            cell.Item2.range.def.ToString();
                        values.Add(new Tuple<String, String>(heading, content));
                    }

                    return getParameterTemplate(name ?? "", values);
                })
                .Case((SelectionInput t) =>
                {
                    // Selection inputs produce nothing. generatePDF skips null templates, so these
                    // inputs leave no row and take no height.
                    return null;
                })
                .Case((SelectorValueToggleInput t) =>
                {
                    var cells = t.GetSelected();

                    String name = Resources.Values.Remotes.RemoteStrings.ResourceManager.GetString(t.commandName);
                    var values = new List<Tuple<String, String>>();
                    foreach (var cell in cells)
                    {
                        String heading = cell.Item1?.description;
                        String content = Resources.Values.Remotes.RemoteStrings.ResourceManager.GetString(cell.Item2.description);
                        values.Add(new Tuple<String, String>(heading, content));
                    }
                    return getParameterTemplate(name ?? "", values);
                })
                .Case((ToggleInput t) =>
                {
                    var cells = t.GetSelected();

                    String name = Resources.Values.Remotes.RemoteStrings.ResourceManager.GetString(t.commandName);
                    var values = new List<Tuple<String, String>>();
                    foreach (var cell in cells)
                    {
                        String heading = cell.Item1?.description;
                        String content = Resources.Values.Remotes.RemoteStrings.ResourceManager.GetString(cell.Item2.description);
                        values.Add(new Tuple<String, String>(heading, content));
                    }
                    return getParameterTemplate(name ?? "", values);
                })
                .Case((TriggerInput t) =>
                {
                    var cells = t.GetSelected();

                    String name = Resources.Values.Remotes.RemoteStrings.ResourceManager.GetString(t.commandName);
                    var values = new List<Tuple<String, String>>();
                    foreach (var cell in cells)
                    {
                        String heading = cell.Item1?.description;
                        String content = Resources.Values.Remotes.RemoteStrings.ResourceManager.GetString(cell.Item2.description);
                        values.Add(new Tuple<String, String>(heading, content));
                    }
                    return getParameterTemplate(name ?? "", values);
                })
                .Case((ValueDropdownInput t) =>
                {
                    var cells = t.GetSelected();

                    String name = Resources.Values.Remotes.RemoteStrings.ResourceManager.GetString(t.commandName);
                    var values = new List<Tuple<String, String>>();
                    foreach (var cell in cells)
                    {
                        String heading = cell.Item1?.description;
                        // Dropdown values show the numeric range.def. They are not looked up as
                        // resource keys the way toggle and trigger descriptions are.
                        String content = cell.Item2.range.def.ToString();
                        values.Add(new Tuple<String, String>(heading, content));
                    }

                    return getParameterTemplate(name ?? "", values);
                })
                .Case((BelriRelCurveSelection t) =>
                {
                    // Curve selections have a fixed five-row layout of their own, so the generic
                    // parameter template is not used for them.
                    var name = Resources.Values.Remotes.RemoteStrings.ResourceManager.GetString(t.commandName);
                    return getBelriRelCurveTemplate(name, t);
                })
                .Case((ValueToggleInput t) =>
                {
                    var cells = t.GetSelected();

                    String name = Resources.Values.Remotes.RemoteStrings.ResourceManager.GetString(t.commandName);
                    var values = new List<Tuple<String, String>>();
                    foreach (var cell in cells)
                    {
                        String heading = cell.Item1?.description;
                        String content = cell.Item2.range.def.ToString();
                        values.Add(new Tuple<String, String>(heading, content));
                    }
                    
                    return getParameterTemplate(name ?? "", values);
                })
                .Case((CalendarInput t) =>
                {
                    var name = Resources.Values.Remotes.RemoteStrings.ResourceManager.GetString(t.commandName);

                    var values = new List<Tuple<String, String>>();
                    // The heading is null, so the calendar parameter gets a name row and a single
                    // value row. DateTime.ToString() formats with the current culture.
                    values.Add(new Tuple<String, String>(null, t.DateTime.ToString()));

                    return getParameterTemplate(name ?? "", values);
                });
        }

        /// <summary>
        /// Lazily creates the single generator on first access. Every later call returns that same
        /// object, so the input switch is built only once.
        /// </summary>
        public static PDFExportGenerator Instance
        {
          get
          {
            if (instance == null)
            {
              instance = new PDFExportGenerator();
            }
            return instance;
          }
        }

        /// <summary>
        /// Reads everything it needs straight from the database. The floors, rooms, devices,
        /// attributes, bridge and stored inputs of the passed project are overwritten along the
        /// way. Returns the stored file's name after the PDF has been handed to the platform file
        /// service.
        /// </summary>
        public async System.Threading.Tasks.Task<String> generatePDF(Project project)
        {
            //Create a new PDF document. 
            PdfDocument document = new PdfDocument();
            // Set before the first page is added, so the first page and every later one use A4.
            document.PageSettings.Size = PdfPageSize.A4;
            //Create 1st page of the PDF document.
            var page = document.Pages.Add();

            // The title font and the footer font are both constructed from this one stream.
            Stream fontStream = typeof(App).GetTypeInfo().Assembly.GetManifestResourceStream(OswaldRegular);
            PdfBrush brush = new PdfSolidBrush(new PdfColor(Color.Black));
            // 16-point font, used for the project title line only.
            PdfFont font = new PdfTrueTypeFont(fontStream, 16);
            // 11-point font, used for the page-number footer.
            var font11 = new PdfTrueTypeFont(fontStream, 11);

            //Get client size of the page.
            PdfPageTemplateElement footer = new PdfPageTemplateElement(new Syncfusion.Drawing.RectangleF(0, 0, document.Pages[0].GetClientSize().Width, 20));
            ////Draw page number field at the footer section of a PDF page
            PdfPageNumberField pageNumber = new PdfPageNumberField(font11);
            // Page number and page count fields are filled in per page when the document is
            // rendered. With the format below, a page shows text such as "3 / 7".
            PdfPageCountField count = new PdfPageCountField(font11);
            // Joins the page number and page count fields into one "{0} / {1}" string in black.
            PdfCompositeField compositeField = new PdfCompositeField(font11, brush, "{0} / {1}", pageNumber, count);
            compositeField.Bounds = footer.Bounds;
            // Drawn at x 470 inside the 20-high footer, which puts the numbers close to the
            // footer's right end. Assigning the footer to Template.Bottom repeats it on every
            // page.
            compositeField.Draw(footer.Graphics, new Syncfusion.Drawing.PointF(470, 0));

            //set footer template at bottom of the PDF document.
            document.Template.Bottom = footer;

            //Create an instance to graphics to draw the element.
            PdfGraphics graphics = page.Graphics;

            // Title row at y 80: a black label, then the project name and description in red.
            // Worked example: a label 60 wide puts the red text at x 70, because titleSpace adds
            // 10.
            var projectLabel = Resources.Values.Strings.PDF_PROJECT;
            graphics.DrawString(projectLabel,
                font, PdfBrushes.Black, new Syncfusion.Drawing.PointF(0, 80));

            var projectLabelSize = font.MeasureString(projectLabel);
            graphics.DrawString(project.name + " - " + project.description, font, PdfBrushes.Red, new Syncfusion.Drawing.PointF(projectLabelSize.Width + titleSpace, 80));

            //Load the logo from the embedded resources.
            PdfBitmap image = new PdfBitmap(typeof(App).GetTypeInfo().Assembly.GetManifestResourceStream("BridgeApp.Resources.Images.selderen_logo.png"));

            //Draw the image.
            graphics.DrawImage(image, 345, 0, 170, 30);

            // Floors and rooms keep the order the table query returns them in, since no ordering
            // is applied.
            project.floors = await DBConnector<Floor>.GetInstance().Connection.Table<Floor>().Where(i => i.projectId == project.id).ToListAsync();
            // The first room header starts at y 160, below the logo (y 0 to 30) and the title row
            // at y 80.
            PointF roomPosition = new PointF(0, 160);

            foreach (var floor in project.floors)
            {
                floor.rooms = await DBConnector<Room>.GetInstance().Connection.Table<Room>().Where(i => i.floorId == floor.id).ToListAsync();

                foreach (var room in floor.rooms)
                {
                    // Built before any drawing so its height is known for the page-break checks
                    // that follow.
                    var roomTemplate = getRoomTemplate(floor.name, room.name);
                    // Each RoomDeviceRelation is one placement of a device in this room. The same
                    // device row can appear in several rooms under different definitions.
                    var roomDevices = await DBConnector<RoomDeviceRelation>.GetInstance().Connection.Table<RoomDeviceRelation>().Where(r => r.roomId == room.id).ToListAsync();

                    var devices = new List<Device>();
                    foreach (var rdr in roomDevices)
                    {
                        // The catalogue device row is loaded, then its name is replaced by the
                        // placement's definition. Its deviceRelationID becomes the placement id,
                        // so the stored inputs below belong to this placement and not to the
                        // device type.
                        var device = await DBConnector<Device>.GetInstance().Connection.Table<Device>().Where(d => d.id == rdr.deviceId).FirstOrDefaultAsync();
                        device.name = rdr.definition;
                        device.deviceRelationID = rdr.id;

                        // The whole SVDeviceRelation table is read and filtered in memory by
                        // device id. Each matching ResultSV row is appended to device.attributes.
                        var SVDeviceRelations = await DBConnector<SVDeviceRelation>.GetInstance().Connection.Table<SVDeviceRelation>().ToListAsync();
                        SVDeviceRelations = SVDeviceRelations.Where(r => r.deviceId == device.id).ToList();
                        foreach (var sdr in SVDeviceRelations)
                        {
                            var sv = await DBConnector<ResultSV>.GetInstance().Connection.Table<ResultSV>().Where(r => r.id == sdr.showValueId).FirstOrDefaultAsync();
                            device.attributes.Add(sv);
                        }

                        // The hash covers the project id and the floor, room and device names
                        // joined with "/", for example 7/Ground/Kitchen/Lamp 1. A bridge is found
                        // only when a BridgeDeviceRelation row holds the same hash. Renaming any
                        // of the three levels therefore changes the result.
                        var hash = generateDeviceHash(project, floor, room, device);
                        var bridgeRelation = await DBConnector<BridgeDeviceRelation>.GetInstance().Connection.Table<BridgeDeviceRelation>().Where(bdr => bdr.relationHash == hash)?.FirstOrDefaultAsync();
                        // A null bridge UUID is allowed here. getDeviceTemplate turns it into an
                        // empty string.
                        device.assignedBridge = bridgeRelation?.bridgeUUID;

                        // Filtered by the placement id (deviceRelationID) and not by the device
                        // id, so each placement lists only its own settings.
                        device.storedInputs = await DBConnectorNullable<DeviceInputRelation>.GetInstance().Connection.Table<DeviceInputRelation>().Where(d => d.deviceId == device.deviceRelationID).ToListAsync();
                        devices.Add(device);
                    }
                    room.devices = devices;

                    // A room without devices is drawn here on its own, after a page check. A room
                    // with devices has its header drawn together with its first device in the loop
                    // below, so the two never end up on separate pages.
                    if (room.devices.Count == 0)
                    {
                        if (roomPosition.Y + roomTemplate.Height > graphics.ClientSize.Height)
                        {
                            page = document.Pages.Add();
                            graphics = page.Graphics;
                            roomPosition = new PointF(0, 0);
                        }

                        graphics.DrawPdfTemplate(roomTemplate, roomPosition);
                    }

                    // Device cursor: indented 20 and placed 24 below the room header. Worked
                    // example: a room at y 160 with its 27-high header puts the first device at
                    // 211.
                    var position = new PointF(20, roomPosition.Y + roomTemplate.Height + 24);
                    var first = true;
                    foreach (var device in room.devices)
                    {
                        var deviceTemplate = getDeviceTemplate(device.name, device.deviceTitle, device.deviceOrderNumber, device.assignedBridge);

                        // For the first device, the room header and the device header move
                        // together. If the device block would not fit, both start a new page: the
                        // room at y 0 and the device at 0 + 27 + 24 = 51.
                        if (first)
                        {
                            if (position.Y + deviceTemplate.Height > graphics.ClientSize.Height)
                            {
                                page = document.Pages.Add();
                                graphics = page.Graphics;
                                roomPosition = new PointF(0, 0);
                                position = new PointF(20, roomPosition.Y + roomTemplate.Height + 24);
                            }
                            graphics.DrawPdfTemplate(roomTemplate, roomPosition);
                            graphics.DrawPdfTemplate(deviceTemplate, position);
                        }
                        else
                        {
                            // Later devices are drawn at the cursor left by the previous device's
                            // inputs plus 30, or at the top of a new page if the block would not fit.
                            if (position.Y + deviceTemplate.Height > graphics.ClientSize.Height)
                            {
                                page = document.Pages.Add();
                                graphics = page.Graphics;
                                position = new PointF(20, 0);
                            }
                            graphics.DrawPdfTemplate(deviceTemplate, position);
                        }
                        first = false;

                        //draw stored inputs

                        var parameterBlockTemplate = getParameterBlockTemplate();
                        // The parameter block heading sits 30 below the 100-high device template.
                        // A device at 211 puts the heading at 341.
                        var storedPosition = new PointF(20, position.Y + deviceTemplate.Height + 30);
                        // Set when the block heading moves to a new page. The bracket then runs
                        // from the top of the new page, because its start at the device header is
                        // on the previous page.
                        var left = false;

                        // Pen for the left bracket: a tick of length titleSpace at the device
                        // header's y + 10, a vertical line at x 0, and a tick at the block
                        // heading's y + 10.
                        var linePen = new PdfPen(PdfBrushes.Black);
                        linePen.Width = 1;
                        linePen.DashStyle = PdfDashStyle.Solid;
                        // The vertical shift of both bracket ticks below their header's top edge.
                        var borderOffset = 10;

                        // Without stored inputs, the block heading is drawn here on its own. With
                        // inputs, it is drawn only when the first non-null input template is
                        // placed, so the heading and that input share a page. Before breaking, the
                        // old page gets the upper tick and a line down to its bottom.
                        if (device.storedInputs.Count == 0)
                        {
                            if (storedPosition.Y + parameterBlockTemplate.Height > graphics.ClientSize.Height)
                            {
                                graphics.DrawLine(linePen, new PointF(0, position.Y + borderOffset), new PointF(titleSpace, position.Y + borderOffset));
                                graphics.DrawLine(linePen, new PointF(0, position.Y + borderOffset), new PointF(0, graphics.ClientSize.Height));
                                page = document.Pages.Add();
                                graphics = page.Graphics;
                                storedPosition = new PointF(20, 0);
                                left = true;
                            }
                            graphics.DrawPdfTemplate(parameterBlockTemplate, storedPosition);
                        }

                        // Closes the bracket for a device with no inputs: from the page top when
                        // the heading moved, otherwise from the device tick down to the heading
                        // tick. A device with inputs also takes the else path here, and its
                        // bracket is drawn again later if the heading moves.
                        if (left && device.storedInputs.Count == 0)
                        {
                            graphics.DrawLine(linePen, new PointF(0, 0), new PointF(0, storedPosition.Y + borderOffset));
                            graphics.DrawLine(linePen, new PointF(0, storedPosition.Y + borderOffset), new PointF(titleSpace, storedPosition.Y + borderOffset));
                        }
                        else
                        {
                            graphics.DrawLine(linePen, new PointF(0, position.Y + borderOffset), new PointF(titleSpace, position.Y + borderOffset));
                            graphics.DrawLine(linePen, new PointF(0, position.Y + borderOffset), new PointF(0, storedPosition.Y + borderOffset));
                            graphics.DrawLine(linePen, new PointF(0, storedPosition.Y + borderOffset), new PointF(titleSpace, storedPosition.Y + borderOffset));
                        }

                        // Input templates start directly under the 27-high block heading, with no
                        // gap.
                        var inputPosition = new PointF(20, storedPosition.Y + parameterBlockTemplate.Height);
                        // True until the first non-null template has been placed. That template is
                        // what triggers drawing the block heading.
                        var firstInputTemplate = true;
                        foreach (var storedInput in device.storedInputs)
                        {
                            var tempList = new List<PdfTemplate>();
                            // Scene editor inputs give one template per scene, and each scene gets
                            // its own page check. Every other input gives one template, which may
                            // be null.
                            if (DeviceHelper.GetControlElement(device, storedInput).GetType() == typeof(SceneEditorInput))
                            {
                                var sceneInput = (SceneEditorInput)DeviceHelper.GetControlElement(device, storedInput);
                                var name = Resources.Values.Remotes.RemoteStrings.ResourceManager.GetString(sceneInput.commandName);
                                tempList.AddRange(getSceneEditorTemplate(name ?? "", sceneInput));
                            }
                            else
                            {
                                PdfTemplate temp = null;

                                // If building the template throws, temp stays null, and the input
                                // is left out like any other null template.
                                try
                                {
                                    temp = _inputSwitch.Switch(DeviceHelper.GetControlElement(device, storedInput));
                                }
                                catch (Exception e)
                                {

                                }
                                tempList.Add(temp);
                            }

                            foreach (var inputTemp in tempList)
                            {
                                // Placement of the first drawable template. If it cannot fit under
                                // the heading, the old page gets the bracket down to its bottom.
                                // The new page then holds the heading at y 0 and the inputs from y
                                // 27, and the bracket restarts at the page top.
                                if (firstInputTemplate && inputTemp != null)
                                {
                                    if (inputPosition.Y + inputTemp.Height > graphics.ClientSize.Height)
                                    {
                                        graphics.DrawLine(linePen, new PointF(0, position.Y + borderOffset), new PointF(titleSpace, position.Y + borderOffset));
                                        graphics.DrawLine(linePen, new PointF(0, position.Y + borderOffset), new PointF(0, graphics.ClientSize.Height));
                                        page = document.Pages.Add();
                                        graphics = page.Graphics;
                                        storedPosition = new PointF(20, 0);
                                        inputPosition = new PointF(20, storedPosition.Y + parameterBlockTemplate.Height);
                                        left = true;
                                    }
                                    graphics.DrawPdfTemplate(parameterBlockTemplate, storedPosition);

                                    if (left)
                                    {
                                        graphics.DrawLine(linePen, new PointF(0, 0), new PointF(0, storedPosition.Y + borderOffset));
                                        graphics.DrawLine(linePen, new PointF(0, storedPosition.Y + borderOffset), new PointF(titleSpace, storedPosition.Y + borderOffset));
                                    }
                                    else
                                    {
                                        graphics.DrawLine(linePen, new PointF(0, position.Y + borderOffset), new PointF(titleSpace, position.Y + borderOffset));
                                        graphics.DrawLine(linePen, new PointF(0, position.Y + borderOffset), new PointF(0, storedPosition.Y + borderOffset));
                                        graphics.DrawLine(linePen, new PointF(0, storedPosition.Y + borderOffset), new PointF(titleSpace, storedPosition.Y + borderOffset));
                                    }
                                    firstInputTemplate = false;
                                }

                                // Applies to every template, including the first. A template that
                                // would pass the page bottom moves to y 0 on a new page. The
                                // cursor then advances by the template's height, so consecutive
                                // inputs touch.
                                if (inputTemp != null)
                                {
                                    if (inputPosition.Y + inputTemp.Height > graphics.ClientSize.Height)
                                    {
                                        page = document.Pages.Add();
                                        graphics = page.Graphics;
                                        inputPosition = new PointF(20, 0);
                                    }

                                    graphics.DrawPdfTemplate(inputTemp, inputPosition);
                                    inputPosition = new PointF(20, inputPosition.Y + inputTemp.Height);
                                }
                            }
                        }

                        // The next device starts 30 below the last placed input. When nothing was
                        // placed, it starts 30 below the point just under the block heading.
                        position = new PointF(20, inputPosition.Y + 30);

                    }
                    // The next room header goes 30 below the last device cursor. Each device left
                    // that cursor 30 below its inputs, so rooms are separated by 60.
                    roomPosition = new PointF(0, position.Y + 30);
                }
            }
            // Local time, formatted as project name + "_dd-MM-yy_HH-mm". Two exports of the same
            // project within one minute get the same name.
            var time = DateTime.Now;
            String fileName = project.name + time.ToString("_dd-MM-yy_HH-mm") + ".pdf";
            //Save the Stream as PDF document. 

            MemoryStream stream = new MemoryStream();
            // Saved into memory before Close(true), because closing releases the document's
            // contents.
            document.Save(stream);

            //close the document.
            document.Close(true);
            // The platform implementation registered with DependencyService writes the stream.
            // This method only returns the name it chose.
            DependencyService.Get<IStoreFile>().storeStreamInDocuments(fileName, stream);
            return fileName;
        }

        #region Template getter

        protected PdfTemplate GetStoredInputTemplate(DeviceInputRelation input)
        {
            return new PdfTemplate(535, 27);
        }

        /// <summary>
        /// Null floor, room or device contributes an empty segment through ?., so the "/"
        /// separators stay in place.
        /// </summary>
        protected long generateDeviceHash(Project project, Floor floor, Room room, Device device)
        {

            return HashUtil.Hash(project.id + "/" + floor?.name + "/" + room?.name + "/" + device?.name);
        }

        /// <summary>
        /// One-line room header 535 wide: a black floor label, then the floor name in upper case
        /// and red, 160 of space, then the room label and the room name in red. Worked x positions:
        /// with a label 40 wide, the floor name sits at 50. With a floor name 60 wide, the room
        /// label sits at 40 + 60 + 160 = 260. A room label 45 wide puts the room name at 305 + 10 =
        /// 315.
        /// </summary>
        private PdfTemplate getRoomTemplate(String floorname, String roomname)
        {
            PdfTemplate template = new PdfTemplate(535, 27);

            var floor = floorname.ToUpper();
            var floorAdditional = Resources.Values.Strings.PDF_FLOOR;
            var room = roomname.ToUpper();
            var roomAdditional = Resources.Values.Strings.PDF_ROOM;

            PdfFont font = new PdfTrueTypeFont(typeof(App).GetTypeInfo().Assembly.GetManifestResourceStream(OswaldRegular), 13);
            template.Graphics.DrawString(floorAdditional, font, PdfBrushes.Black, new Syncfusion.Drawing.PointF(0, 0));
            SizeF textArea = font.MeasureString(floorAdditional);
            template.Graphics.DrawString(floor, font, PdfBrushes.Red, new Syncfusion.Drawing.PointF(textArea.Width + titleSpace, 0));

            // textArea's width accumulates the x of the next element, and its height stays at the
            // measured label height for the lines below.
            textArea = textArea + new SizeF(font.MeasureString(floor).Width + 160, 0);
            template.Graphics.DrawString(roomAdditional, font, PdfBrushes.Black, new Syncfusion.Drawing.PointF(textArea.Width, 0));

            textArea = textArea + new SizeF(font.MeasureString(roomAdditional).Width, 0);
            template.Graphics.DrawString(room, font, PdfBrushes.Red, new Syncfusion.Drawing.PointF(textArea.Width + titleSpace, 0));

            var lineDividerPen = new PdfPen(PdfBrushes.Black);
            lineDividerPen.Width = 1;
            lineDividerPen.DashStyle = PdfDashStyle.Solid;
            // Two rules under the text: a short 29-wide accent at label height + 6, then a
            // full-width line one point lower.
            textArea = textArea + new SizeF(0, 6);
            template.Graphics.DrawLine(lineDividerPen, new PointF(0, textArea.Height), new PointF(29, textArea.Height));
            textArea = textArea + new SizeF(0, 1);
            template.Graphics.DrawLine(lineDividerPen, new PointF(0, textArea.Height), new PointF(535, textArea.Height));

            return template;
        }

        /// <summary>
        /// Fixed 515 by 100 device block with three rows: the device name in upper case and red,
        /// the product name, and the order number. Values start at x 140. generatePDF relies on
        /// this fixed height of 100 for page breaks and for the 30-point gap to the parameter
        /// block.
        /// </summary>
        private PdfTemplate getDeviceTemplate(String deviceName, String productName, String productNumber, String assignedBridge)
        {
            if (assignedBridge == null)
            {
                assignedBridge = "";
            }

            PdfTemplate template = new PdfTemplate(515, 100);

            var devStr = Resources.Values.Strings.PDF_DEVICE;
            var _deviceName = deviceName.ToUpper();
            var namStr = Resources.Values.Strings.PDF_PRODUCT_NAME;
            var nnbStr = Resources.Values.Strings.PDF_PRODUCT_NR;

            var offset = 140;
            var rowPadding = 5.5f;

            PdfFont font12 = new PdfTrueTypeFont(typeof(App).GetTypeInfo().Assembly.GetManifestResourceStream(OswaldRegular), 12);
            template.Graphics.DrawString(devStr, font12, PdfBrushes.Black, new Syncfusion.Drawing.PointF(0, 0));
            template.Graphics.DrawString(_deviceName, font12, PdfBrushes.Red, new Syncfusion.Drawing.PointF(offset, 0));
            SizeF textArea = new SizeF(0, font12.MeasureString(_deviceName).Height + titleSpace);

            var lineDividerPen = new PdfPen(PdfBrushes.Black);
            // 5.5 / 11 gives a 0.5-point divider. rowPadding also serves as the padding above and
            // below each row.
            lineDividerPen.Width = rowPadding / 11;
            lineDividerPen.DashStyle = PdfDashStyle.Solid;
            template.Graphics.DrawLine(lineDividerPen, new PointF(0, textArea.Height), new PointF(515, textArea.Height));

            PdfFont font11B = new PdfStandardFont(PdfFontFamily.Helvetica, 11f, PdfFontStyle.Bold);
            PdfFont font11 = new PdfStandardFont(PdfFontFamily.Helvetica, 11f);

            textArea = textArea + new SizeF(0, rowPadding);
            template.Graphics.DrawString(namStr, font11B, PdfBrushes.Black, new Syncfusion.Drawing.PointF(0, textArea.Height));
            template.Graphics.DrawString(productName, font11, PdfBrushes.Black, new Syncfusion.Drawing.PointF(offset, textArea.Height));
            // Row height is taken from the bold label's measurement plus 5.5. The value text on
            // the same row is not measured.
            textArea = textArea + new SizeF(0, font11.MeasureString(namStr).Height + rowPadding);

            template.Graphics.DrawLine(lineDividerPen, new PointF(0, textArea.Height), new PointF(515, textArea.Height));

            textArea = textArea + new SizeF(0, rowPadding);
            template.Graphics.DrawString(nnbStr, font11B, PdfBrushes.Black, new Syncfusion.Drawing.PointF(0, textArea.Height));
            template.Graphics.DrawString(productNumber, font11, PdfBrushes.Black, new Syncfusion.Drawing.PointF(offset, textArea.Height));
            textArea = textArea + new SizeF(0, font11.MeasureString(nnbStr).Height + rowPadding);
            template.Graphics.DrawLine(lineDividerPen, new PointF(0, textArea.Height), new PointF(515, textArea.Height));

            return template;
        }

        /// <summary>
        /// Column heading row for a device's settings. Its fixed height of 27 is what generatePDF
        /// adds to reach the first input, so the two numbers must stay equal.
        /// </summary>
        private PdfTemplate getParameterBlockTemplate()
        {
            var height = 27;
            PdfTemplate template = new PdfTemplate(515, height);

            PdfFont font12 = new PdfTrueTypeFont(typeof(App).GetTypeInfo().Assembly.GetManifestResourceStream(OswaldRegular), 12);
            var paramStr = Resources.Values.Strings.PDF_LIST_LABEL;
            var contentStr = Resources.Values.Strings.PDF_LIST_CONTENT;

            var offset = 140;
            template.Graphics.DrawString(paramStr, font12, PdfBrushes.Black, new Syncfusion.Drawing.PointF(0, 0));
            template.Graphics.DrawString(contentStr, font12, PdfBrushes.Red, new Syncfusion.Drawing.PointF(offset, 0));
            SizeF textArea = new SizeF(0, font12.MeasureString(contentStr).Height + titleSpace);

            var lineDividerPen = new PdfPen(PdfBrushes.Black);
            lineDividerPen.Width = 0.5f;
            lineDividerPen.DashStyle = PdfDashStyle.Solid;
            template.Graphics.DrawLine(lineDividerPen, new PointF(0, textArea.Height), new PointF(515, textArea.Height));

            return template;
        }

        /// <summary>
        /// Works in two passes. The first sums the row heights to size the template, and the second
        /// draws the same rows. Each row is 5.5 padding, a bold label, 5.5 padding, then a divider.
        /// Adding a row to one pass without the other either clips the output or leaves empty
        /// space.
        /// </summary>
        private PdfTemplate getParameterTemplate(String parameterName, List<Tuple<String, String>> parameterValues)
        {
            var paramStr = Resources.Values.Strings.PDF_PARAMETER_NAME;
            var valueStr = Resources.Values.Strings.PDF_PARAMETER_VALUE;
            var channelStr = Resources.Values.Strings.PDF_PARAMETER_CHANNEL;

            var offset = 140;
            var rowPadding = 5.5f;

            var lineDividerPen = new PdfPen(PdfBrushes.Black);
            lineDividerPen.Width = rowPadding / 11;
            lineDividerPen.DashStyle = PdfDashStyle.Solid;

            PdfFont font11B = new PdfStandardFont(PdfFontFamily.Helvetica, 11f, PdfFontStyle.Bold);
            PdfFont font11 = new PdfStandardFont(PdfFontFamily.Helvetica, 11f);

            var totalHeight = 0f;
            // Worked example: with the bold label height h and one heading/content pair, the total
            // is (h + 11) for the name row, + (h + 11) for the channel row, + (h + 11) for the
            // value row, + 10 of bottom padding.
            totalHeight += font11B.MeasureString(paramStr).Height + 2 * rowPadding;
            foreach (var value in parameterValues)
            {
                // A null heading or null content skips its row in both passes, so an empty list
                // gives just the name row plus 10.
                if (value.Item1 != null)
                {
                    totalHeight += font11B.MeasureString(channelStr).Height + 2 * rowPadding;
                }
                if (value.Item2 != null)
                {
                    totalHeight += font11B.MeasureString(valueStr).Height + 2 * rowPadding;
                }
            }
            totalHeight += titleSpace;
            PdfTemplate template = new PdfTemplate(515, totalHeight);

            // The drawing cursor starts at 5.5 so the first label sits below the top padding that
            // the height pass counted.
            SizeF textArea = new SizeF(0, rowPadding);
            template.Graphics.DrawString(paramStr, font11B, PdfBrushes.Black, new Syncfusion.Drawing.PointF(0, textArea.Height));
            template.Graphics.DrawString(parameterName, font11, PdfBrushes.Black, new Syncfusion.Drawing.PointF(offset, textArea.Height));
            textArea = textArea + new SizeF(0, font11B.MeasureString(paramStr).Height + rowPadding);
            template.Graphics.DrawLine(lineDividerPen, new PointF(0, textArea.Height), new PointF(515, textArea.Height));

            foreach (var value in parameterValues)
            {
                if (value.Item1 != null)
                {
                    textArea = textArea + new SizeF(0, rowPadding);
                    template.Graphics.DrawString(channelStr, font11B, PdfBrushes.Black, new Syncfusion.Drawing.PointF(0, textArea.Height));
                    template.Graphics.DrawString(value.Item1, font11, PdfBrushes.Black, new Syncfusion.Drawing.PointF(offset, textArea.Height));
                    textArea = textArea + new SizeF(0, font11B.MeasureString(channelStr).Height + rowPadding);
                    template.Graphics.DrawLine(lineDividerPen, new PointF(0, textArea.Height), new PointF(515, textArea.Height));
                }

                if (value.Item2 != null)
                {
                    textArea = textArea + new SizeF(0, rowPadding);
                    template.Graphics.DrawString(valueStr, font11B, PdfBrushes.Black, new Syncfusion.Drawing.PointF(0, textArea.Height));
                    template.Graphics.DrawString(value.Item2, font11, PdfBrushes.Black, new Syncfusion.Drawing.PointF(offset, textArea.Height));
                    textArea = textArea + new SizeF(0, font11B.MeasureString(valueStr).Height + rowPadding);
                    template.Graphics.DrawLine(lineDividerPen, new PointF(0, textArea.Height), new PointF(515, textArea.Height));
                }
            }

            return template;
        }

        /// <summary>
        /// One template per scene key in step2's _lightPowerSceneValues, so generatePDF can break
        /// pages between scenes. Only the first scene's template carries the parameter name row.
        /// Each scene lists its scene row and then three sections, each with a heading followed by
        /// one row per channel summary. Labels wrap inside a 130-wide box, and they are measured at
        /// that same width, so wrapped lines are counted in the height.
        /// </summary>
        private List<PdfTemplate> getSceneEditorTemplate(String parameterName, SceneEditorInput input)
        {
            var result = new List<PdfTemplate>();

            var paramStr = Resources.Values.Strings.PDF_PARAMETER_NAME;
            var sceneString = Resources.Values.Remotes.SelectorStrings.SCENE;
            var step2Str = Resources.Values.Remotes.RemoteStrings.SCENE_EDITOR_STEP_LIGHTING;
            var step3Str = Resources.Values.Remotes.RemoteStrings.SCENE_EDITOR_STEP_ADDITIONAL;
            var step4Str = Resources.Values.Remotes.RemoteStrings.SCENE_EDITOR_STEP_SWITCHES;

            var offset = 140;
            var rowPadding = 5.5f;
            // Label wrap width of 140 − 10 = 130 keeps a wrapped label clear of the value column
            // at x 140. A box height of 1000 leaves the height effectively open.
            var maxValWidth = offset - titleSpace;
            var maxHeight = 1000;

            var lineDividerPen = new PdfPen(PdfBrushes.Black);
            lineDividerPen.Width = rowPadding / 11;
            lineDividerPen.DashStyle = PdfDashStyle.Solid;

            PdfFont font11B = new PdfStandardFont(PdfFontFamily.Helvetica, 11f, PdfFontStyle.Bold);
            PdfFont font11 = new PdfStandardFont(PdfFontFamily.Helvetica, 11f);

            var first = true;

            // The step1 to step4 properties are cast to their concrete scene step types. Each cast
            // throws InvalidCastException if the stored step has another type.
            foreach (var scene in ((SceneStepLightingInput)input.step2)._lightPowerSceneValues)
            {
                var totalHeight = 0f;
                if (first)
                {
                    totalHeight += font11B.MeasureString(paramStr, maxValWidth).Height + 2 * rowPadding;
                }
                totalHeight += font11B.MeasureString(sceneString, maxValWidth).Height + 2 * rowPadding;
                totalHeight += font11B.MeasureString(step2Str).Height + 2 * rowPadding;

                foreach (var channel in ((SceneStepLightingInput)input.step2).GetChannelSummariesScene(scene.Key))
                {
                    totalHeight += font11B.MeasureString(SelectorStrings.CHANNEL + " " + channel.Key, maxValWidth).Height + 2 * rowPadding;
                }

                totalHeight += font11B.MeasureString(step3Str).Height + 2 * rowPadding;
                foreach (var channel in ((SceneStepAdditionalLightingInput)input.step3).GetChannelSummariesScene(scene.Key))
                {
                    totalHeight += font11B.MeasureString(SelectorStrings.DALI_CHANNEL + " " + channel.Key, maxValWidth).Height + 2 * rowPadding;
                }

                totalHeight += font11B.MeasureString(step4Str).Height + 2 * rowPadding;
                foreach (var channel in ((SceneStepDaliSwitchInput)input.step4).GetChannelSummariesScene(scene.Key))
                {
                    totalHeight += font11B.MeasureString(SelectorStrings.SWITCH_CHANNEL + " " + channel.Key, maxValWidth).Height + 2 * rowPadding;
                }

                // 11 points of bottom padding close the scene block.
                totalHeight += 2 * rowPadding;
                PdfTemplate temp = new PdfTemplate(515, totalHeight);

                // Scenes after the first start at 0, and their first row adds the 5.5 padding
                // itself.
                SizeF textArea = new SizeF(0, 0);

                if (first)
                {
                    textArea = new SizeF(0, rowPadding);
                    temp.Graphics.DrawString(paramStr, font11B, PdfBrushes.Black, new Syncfusion.Drawing.RectangleF(0, textArea.Height, maxValWidth, maxHeight));
                    temp.Graphics.DrawString(parameterName, font11, PdfBrushes.Black, new Syncfusion.Drawing.PointF(offset, textArea.Height));
                    textArea = textArea + new SizeF(0, font11B.MeasureString(paramStr, maxValWidth).Height + rowPadding);
                    temp.Graphics.DrawLine(lineDividerPen, new PointF(0, textArea.Height), new PointF(515, textArea.Height));
                    first = false;
                }

                // Appends the step1 name when one exists for this key. Key 3 with a name of
                // Evening shows "3 - Evening"; without a name it shows just "3".
                var sceneName = ((SceneStepSelectionInput)input.step1).sceneNames.ContainsKey(scene.Key)
                    ? " - " + ((SceneStepSelectionInput)input.step1).sceneNames[scene.Key] : "";
                textArea = textArea + new SizeF(0, rowPadding);
                temp.Graphics.DrawString(sceneString, font11B, PdfBrushes.Black, new Syncfusion.Drawing.RectangleF(0, textArea.Height, maxValWidth, maxHeight));
                temp.Graphics.DrawString(scene.Key + sceneName, font11, PdfBrushes.Black, new Syncfusion.Drawing.PointF(offset, textArea.Height));
                textArea = textArea + new SizeF(0, font11B.MeasureString(sceneString, maxValWidth).Height + rowPadding);
                temp.Graphics.DrawLine(lineDividerPen, new PointF(0, textArea.Height), new PointF(515, textArea.Height));

                textArea = textArea + new SizeF(0, rowPadding);
                temp.Graphics.DrawString(step2Str, font11B, PdfBrushes.Black, new Syncfusion.Drawing.PointF(0, textArea.Height));
                textArea = textArea + new SizeF(0, font11B.MeasureString(step2Str).Height + rowPadding);
                temp.Graphics.DrawLine(lineDividerPen, new PointF(0, textArea.Height), new PointF(515, textArea.Height));

                // The channel summary query runs again with the same key as in the height pass, so
                // the two passes produce matching row counts.
                foreach (var channel in ((SceneStepLightingInput)input.step2).GetChannelSummariesScene(scene.Key))
                {
                    textArea = textArea + new SizeF(0, rowPadding);
                    temp.Graphics.DrawString(SelectorStrings.CHANNEL + " " + channel.Key, font11B, PdfBrushes.Black, new Syncfusion.Drawing.RectangleF(0, textArea.Height, maxValWidth, maxHeight));
                    temp.Graphics.DrawString(channel.Value, font11, PdfBrushes.Black, new Syncfusion.Drawing.PointF(offset, textArea.Height));
                    textArea = textArea + new SizeF(0, font11B.MeasureString(SelectorStrings.CHANNEL + " " + channel.Key, maxValWidth).Height + rowPadding);
                    temp.Graphics.DrawLine(lineDividerPen, new PointF(0, textArea.Height), new PointF(515, textArea.Height));
                }

                textArea = textArea + new SizeF(0, rowPadding);
                temp.Graphics.DrawString(step3Str, font11B, PdfBrushes.Black, new Syncfusion.Drawing.PointF(0, textArea.Height));
                textArea = textArea + new SizeF(0, font11B.MeasureString(step3Str).Height + rowPadding);
                temp.Graphics.DrawLine(lineDividerPen, new PointF(0, textArea.Height), new PointF(515, textArea.Height));

                foreach (var channel in ((SceneStepAdditionalLightingInput)input.step3).GetChannelSummariesScene(scene.Key))
                {
                    textArea = textArea + new SizeF(0, rowPadding);
                    temp.Graphics.DrawString(SelectorStrings.DALI_CHANNEL + " " + channel.Key, font11B, PdfBrushes.Black, new Syncfusion.Drawing.RectangleF(0, textArea.Height, maxValWidth, maxHeight));
                    temp.Graphics.DrawString(channel.Value, font11, PdfBrushes.Black, new Syncfusion.Drawing.PointF(offset, textArea.Height));
                    textArea = textArea + new SizeF(0, font11B.MeasureString(SelectorStrings.DALI_CHANNEL + " " + channel.Key, maxValWidth).Height + rowPadding);
                    temp.Graphics.DrawLine(lineDividerPen, new PointF(0, textArea.Height), new PointF(515, textArea.Height));
                }

                textArea = textArea + new SizeF(0, rowPadding);
                temp.Graphics.DrawString(step4Str, font11B, PdfBrushes.Black, new Syncfusion.Drawing.PointF(0, textArea.Height));
                textArea = textArea + new SizeF(0, font11B.MeasureString(step4Str).Height + rowPadding);
                temp.Graphics.DrawLine(lineDividerPen, new PointF(0, textArea.Height), new PointF(515, textArea.Height));

                foreach (var channel in ((SceneStepDaliSwitchInput)input.step4).GetChannelSummariesScene(scene.Key))
                {
                    textArea = textArea + new SizeF(0, rowPadding);
                    temp.Graphics.DrawString(SelectorStrings.SWITCH_CHANNEL + " " + channel.Key, font11B, PdfBrushes.Black, new Syncfusion.Drawing.RectangleF(0, textArea.Height, maxValWidth, maxHeight));
                    temp.Graphics.DrawString(channel.Value, font11, PdfBrushes.Black, new Syncfusion.Drawing.PointF(offset, textArea.Height));
                    textArea = textArea + new SizeF(0, font11B.MeasureString(SelectorStrings.SWITCH_CHANNEL + " " + channel.Key, maxValWidth).Height + rowPadding);
                    temp.Graphics.DrawLine(lineDividerPen, new PointF(0, textArea.Height), new PointF(515, textArea.Height));
                }

                result.Add(temp);
            }

            return result;
        }

        /// <summary>
        /// Fixed five-row block: parameter name, location, curve mode, and two yes/no flags for the
        /// colour and brightness modes being off. Labels wrap at 130 like the scene template.
        /// </summary>
        private PdfTemplate getBelriRelCurveTemplate(String parameterName, BelriRelCurveSelection curveInput)
        {
            var paramStr = Resources.Values.Strings.PDF_PARAMETER_NAME;
            var locationStr = Resources.Values.Remotes.RemoteStrings.BELRIREL_LOCATION_LABEL;
            var curveStr = Resources.Values.Remotes.RemoteStrings.BELRIREL_CURVE_LABEL;
            var curveColorOffString = Resources.Values.Remotes.RemoteStrings.BELRIREL_MODE_CCT_OFF;
            var curveBrightnessOffString = Resources.Values.Remotes.RemoteStrings.BELRIREL_MODE_BRIGHTNESS_OFF;

            var totalHeight = 0f;
            var offset = 140;
            var maxValWidth = offset - titleSpace;
            var maxHeight = 1000;
            var rowPadding = 5.5f;

            var lineDividerPen = new PdfPen(PdfBrushes.Black);
            lineDividerPen.Width = rowPadding / 11;
            lineDividerPen.DashStyle = PdfDashStyle.Solid;

            PdfFont font11B = new PdfStandardFont(PdfFontFamily.Helvetica, 11f, PdfFontStyle.Bold);
            PdfFont font11 = new PdfStandardFont(PdfFontFamily.Helvetica, 11f);

            // Height is the sum of the five wrapped label heights, each plus 11. Unlike the other
            // templates, no extra bottom padding is added.
            totalHeight += font11B.MeasureString(paramStr, maxValWidth).Height + 2 * rowPadding;
            totalHeight += font11B.MeasureString(locationStr, maxValWidth).Height + 2 * rowPadding;
            totalHeight += font11B.MeasureString(curveStr, maxValWidth).Height + 2 * rowPadding;
            totalHeight += font11B.MeasureString(curveColorOffString, maxValWidth).Height + 2 * rowPadding;
            totalHeight += font11B.MeasureString(curveBrightnessOffString, maxValWidth).Height + 2 * rowPadding;

            PdfTemplate temp = new PdfTemplate(515, totalHeight);

            SizeF textArea = new SizeF(0, rowPadding);
            temp.Graphics.DrawString(paramStr, font11B, PdfBrushes.Black, new Syncfusion.Drawing.RectangleF(0, textArea.Height, maxValWidth, maxHeight));
            temp.Graphics.DrawString(parameterName, font11, PdfBrushes.Black, new Syncfusion.Drawing.PointF(offset, textArea.Height));
            textArea = textArea + new SizeF(0, font11B.MeasureString(paramStr, maxValWidth).Height + rowPadding);
            temp.Graphics.DrawLine(lineDividerPen, new PointF(0, textArea.Height), new PointF(515, textArea.Height));

            // Continent, state and city are resource keys looked up separately and joined with ",
            // ". A key that is not found yields null, which concatenation treats as empty, so the
            // commas remain.
            var locationValue = Resources.Values.Locations.Locations.ResourceManager.GetString(curveInput._continent) + ", ";
            locationValue += Resources.Values.Locations.Locations.ResourceManager.GetString(curveInput._state) + ", ";
            locationValue += Resources.Values.Locations.Locations.ResourceManager.GetString(curveInput._city);

            textArea = textArea + new SizeF(0, rowPadding);
            temp.Graphics.DrawString(locationStr, font11B, PdfBrushes.Black, new Syncfusion.Drawing.RectangleF(0, textArea.Height, maxValWidth, maxHeight));
            temp.Graphics.DrawString(locationValue, font11, PdfBrushes.Black, new Syncfusion.Drawing.PointF(offset, textArea.Height));
            textArea = textArea + new SizeF(0, font11B.MeasureString(locationStr, maxValWidth).Height + rowPadding);
            temp.Graphics.DrawLine(lineDividerPen, new PointF(0, textArea.Height), new PointF(515, textArea.Height));

            textArea = textArea + new SizeF(0, rowPadding);
            temp.Graphics.DrawString(curveStr, font11B, PdfBrushes.Black, new Syncfusion.Drawing.RectangleF(0, textArea.Height, maxValWidth, maxHeight));
            // The curve mode string is itself a key into the main Strings resources and not the
            // remote strings.
            temp.Graphics.DrawString(Resources.Values.Strings.ResourceManager.GetString(curveInput._curveMode), font11, PdfBrushes.Black, new Syncfusion.Drawing.PointF(offset, textArea.Height));
            textArea = textArea + new SizeF(0, font11B.MeasureString(curveStr, maxValWidth).Height + rowPadding);
            temp.Graphics.DrawLine(lineDividerPen, new PointF(0, textArea.Height), new PointF(515, textArea.Height));

            textArea = textArea + new SizeF(0, rowPadding);
            temp.Graphics.DrawString(curveColorOffString, font11B, PdfBrushes.Black, new Syncfusion.Drawing.RectangleF(0, textArea.Height, maxValWidth, maxHeight));
            // Each boolean flag is shown as the localized Yes or No.
            var curveColorOff = curveInput._cctOff ? Resources.Values.Strings.Yes : Resources.Values.Strings.No;
            temp.Graphics.DrawString(curveColorOff, font11, PdfBrushes.Black, new Syncfusion.Drawing.PointF(offset, textArea.Height));
            textArea = textArea + new SizeF(0, font11B.MeasureString(curveColorOffString, maxValWidth).Height + rowPadding);
            temp.Graphics.DrawLine(lineDividerPen, new PointF(0, textArea.Height), new PointF(515, textArea.Height));

            textArea = textArea + new SizeF(0, rowPadding);
            temp.Graphics.DrawString(curveBrightnessOffString, font11B, PdfBrushes.Black, new Syncfusion.Drawing.RectangleF(0, textArea.Height, maxValWidth, maxHeight));
            var brightness = curveInput._brightnessOff ? Resources.Values.Strings.Yes : Resources.Values.Strings.No;
            temp.Graphics.DrawString(brightness, font11, PdfBrushes.Black, new Syncfusion.Drawing.PointF(offset, textArea.Height));
            textArea = textArea + new SizeF(0, font11B.MeasureString(curveBrightnessOffString, maxValWidth).Height + rowPadding);
            temp.Graphics.DrawLine(lineDividerPen, new PointF(0, textArea.Height), new PointF(515, textArea.Height));

            return temp;
        }
        #endregion
    }
}
