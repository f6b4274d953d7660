/*
 * Embeds a System.Drawing image in a worksheet as a picture anchored between two cells.
 * InsertImage maps the image's raw format to an image part type, creates the sheet's drawings part
 * on first use or reuses it, and copies the re-encoded bytes into a new image part. It then builds
 * an anchor whose end cell comes from walking column widths and row heights in EMUs from the start
 * cell, appends the picture, and saves the drawing root.
 */
namespace Jaltalia.Office.Excel.Internal
{
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Globalization;
    using System.Linq;
    using DocumentFormat.OpenXml.Drawing;
    using DocumentFormat.OpenXml.Drawing.Spreadsheet;
    using DocumentFormat.OpenXml.Packaging;
    using DocumentFormat.OpenXml.Spreadsheet;
    using Jaltalia.Io;
    using BlipFill = DocumentFormat.OpenXml.Drawing.Spreadsheet.BlipFill;
    using Drawing = DocumentFormat.OpenXml.Spreadsheet.Drawing;
    using NonVisualDrawingProperties = DocumentFormat.OpenXml.Drawing.Spreadsheet.NonVisualDrawingProperties;
    using NonVisualPictureDrawingProperties = DocumentFormat.OpenXml.Drawing.Spreadsheet.NonVisualPictureDrawingProperties;
    using NonVisualPictureProperties = DocumentFormat.OpenXml.Drawing.Spreadsheet.NonVisualPictureProperties;
    using Picture = DocumentFormat.OpenXml.Drawing.Spreadsheet.Picture;
    using FromMarker = DocumentFormat.OpenXml.Drawing.Spreadsheet.FromMarker;
    using ToMarker = DocumentFormat.OpenXml.Drawing.Spreadsheet.ToMarker;
    using ShapeProperties = DocumentFormat.OpenXml.Drawing.Spreadsheet.ShapeProperties;

    internal static class ExcelImage
    {
        /// <summary>
        /// EMU conversion factors are 914400 per inch and 12700 per point (914400 / 72); column
        /// widths in characters are multiplied by emusPerChar.
        /// </summary>
        private const long emusPerInch = 914400L;
        private const int emusPerPoint = 12700;
        private const int emusPerChar = 66700;

        /// <summary>
        /// Only these four formats can be inserted. Any other RawFormat makes InsertImage throw
        /// before any package part is created.
        /// </summary>
        private static readonly Dictionary<ImageFormat, ImagePartType> imageTypeMap = new Dictionary<ImageFormat, ImagePartType>
        {
            { ImageFormat.Bmp, ImagePartType.Bmp },
            { ImageFormat.Gif, ImagePartType.Gif },
            { ImageFormat.Jpeg, ImagePartType.Jpeg },
            { ImageFormat.Png, ImagePartType.Png }
        };

        internal static void InsertImage(ExcelSheetWriter sheet, Image image, int columnIndex, int rowIndex)
        {
            if (!imageTypeMap.TryGetValue(image.RawFormat, out var imagePartType))
            {
                throw new System.InvalidOperationException(ComponentErrors.UnsupportedImageFormat);
            }

            var worksheetPart = sheet.Worksheet.WorksheetPart;
            ImagePart imagePart;
            WorksheetDrawing worksheetDrawing;
            var drawingsPart = worksheetPart.DrawingsPart;
            // On the first image, the image part gets the same relationship id that the worksheet
            // uses for the new drawings part, and a fresh WorksheetDrawing root is started. Later
            // images get a generated id and join the existing root.
            if (drawingsPart == null)
            {
                drawingsPart = worksheetPart.AddNewPart<DrawingsPart>();
                imagePart = drawingsPart.AddImagePart(imagePartType, worksheetPart.GetIdOfPart(drawingsPart));
                worksheetDrawing = new WorksheetDrawing();
            }
            else
            {
                imagePart = drawingsPart.AddImagePart(imagePartType);
                drawingsPart.CreateRelationshipToPart(imagePart);
                worksheetDrawing = drawingsPart.WorksheetDrawing;
            }

            using (var stream = IoHelper.CreateRecyclableMemoryStream())
            {
                image.Save(stream, image.RawFormat);
                // Rewinding is needed because FeedData would otherwise read from the end of the
                // stream and store no bytes.
                stream.Position = 0;

                imagePart.FeedData(stream);
            }

            // Anchor children are appended in schema order: the markers from CreateAnchor, then
            // the picture, then ClientData.
            var anchor = CreateAnchor(sheet, image, columnIndex, rowIndex);
            anchor.Append(CreatePicture(sheet, image, imagePart, drawingsPart));
            anchor.Append(new ClientData());

            worksheetDrawing.Append(anchor);
            // The root is saved on every insertion, so the drawings part holds every anchor added
            // so far.
            worksheetDrawing.Save(drawingsPart);
        }

        private static Picture CreatePicture(ExcelSheetWriter sheet, Image image, ImagePart imagePart, DrawingsPart drawingsPart)
        {
            // The count includes the part just added, so it is 1 only for the sheet's first image.
            // Only then is the worksheet's Drawing element appended. Its Id, taken from the image
            // part, matches the worksheet's drawings-part id set in InsertImage.
            int imageNumber = drawingsPart.ImageParts.Count();
            if (imageNumber == 1)
            {
                var drawing = new Drawing { Id = drawingsPart.GetIdOfPart(imagePart) };
                sheet.Worksheet.Append(drawing);
            }

            return new Picture
            {
                NonVisualPictureProperties = CreateNonVisualPictureProperties(imageNumber),
                BlipFill = CreateBlipFill(imagePart, drawingsPart),
                ShapeProperties = CreateShapeProperties(image)
            };
        }

        /// <summary>
        /// Ids and names follow the image count: the second image gets Id 1026 and the name
        /// "Picture 2". The aspect ratio is locked.
        /// </summary>
        private static NonVisualPictureProperties CreateNonVisualPictureProperties(int imageNumber)
        {
            return new NonVisualPictureProperties
            {
                NonVisualDrawingProperties = new NonVisualDrawingProperties
                {
                    Id = new DocumentFormat.OpenXml.UInt32Value((uint)(1024 + imageNumber)),
                    Name = string.Format(CultureInfo.CurrentCulture, "Picture {0}", imageNumber),
                    Description = string.Empty
                },
                NonVisualPictureDrawingProperties = new NonVisualPictureDrawingProperties
                {
                    PictureLocks = new PictureLocks
                    {
                        NoChangeAspect = true,
                        NoChangeArrowheads = true
                    }
                }
            };
        }

        /// <summary>
        /// The blip points to the image data by its relationship id from the drawings part. The
        /// stretch with an empty fill rectangle makes the image fill the shape.
        /// </summary>
        private static BlipFill CreateBlipFill(ImagePart imagePart, DrawingsPart drawingsPart)
        {
            var blipFill = new BlipFill
            {
                Blip = new Blip
                {
                    Embed = drawingsPart.GetIdOfPart(imagePart),
                    CompressionState = BlipCompressionValues.Print
                },
                SourceRectangle = new SourceRectangle()
            };

            blipFill.Append(new Stretch
            {
                FillRectangle = new FillRectangle()
            });

            return blipFill;
        }

        /// <summary>
        /// The offset is zero, the extents take the image's Width and Height values as they are,
        /// and the shape is an unfilled rectangle.
        /// </summary>
        private static ShapeProperties CreateShapeProperties(Image image)
        {
            var shapeProperties = new ShapeProperties
            {
                BlackWhiteMode = BlackWhiteModeValues.Auto,
                Transform2D = new Transform2D
                {
                    Offset = new Offset
                    {
                        X = 0L,
                        Y = 0L
                    },
                    Extents = new Extents
                    {
                        Cx = image.Width,
                        Cy = image.Height
                    }
                }
            };

            shapeProperties.Append(new PresetGeometry
            {
                Preset = ShapeTypeValues.Rectangle,
                AdjustValueList = new AdjustValueList()
            });
            shapeProperties.Append(new NoFill());

            return shapeProperties;
        }

        /// <summary>
        /// The start marker sits at the given cell with zero offsets. The end marker takes the cell
        /// and leftover EMU offset found by GetEndColumn and GetEndRow. With OneCell, the picture
        /// moves with its top-left cell but is not resized.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Globalization", "CA1303:Do not pass literals as localized parameters")]
        private static TwoCellAnchor CreateAnchor(ExcelSheetWriter sheet, Image image, int columnIndex, int rowIndex)
        {
            int endColumnIndex = GetEndColumn(sheet, image, columnIndex, out int endColumnOffset);
            int endRowIndex = GetEndRow(sheet, image, rowIndex, out int endRowOffset);

            return new TwoCellAnchor
            {
                EditAs = EditAsValues.OneCell,
                FromMarker = new FromMarker
                {
                    ColumnId = new ColumnId(columnIndex.ToString(CultureInfo.InvariantCulture)),
                    ColumnOffset = new ColumnOffset("0"),
                    RowId = new RowId(rowIndex.ToString(CultureInfo.InvariantCulture)),
                    RowOffset = new RowOffset("0")
                },
                ToMarker = new ToMarker
                {
                    ColumnId = new ColumnId(endColumnIndex.ToString(CultureInfo.InvariantCulture)),
                    ColumnOffset = new ColumnOffset(endColumnOffset.ToString(CultureInfo.InvariantCulture)),
                    RowId = new RowId(endRowIndex.ToString(CultureInfo.InvariantCulture)),
                    RowOffset = new RowOffset(endRowOffset.ToString(CultureInfo.InvariantCulture))
                }
            };
        }

        /// <summary>
        /// Converts the pixel width to EMUs with the horizontal DPI, then subtracts whole column
        /// widths until the remainder is smaller than the current column. For example, 200 px at 96
        /// DPI is 1,905,000 EMUs; with 10-character columns (667,000 EMUs each), the result is
        /// startColumn + 2 with an offset of 571,000. Columns are fetched through the sheet.Columns
        /// indexer, which creates any missing column writer.
        /// </summary>
        private static int GetEndColumn(ExcelSheetWriter sheet, Image image, int startColumn, out int remainingWidth)
        {
            remainingWidth = (int)((image.Width * emusPerInch) / image.HorizontalResolution);

            int currentColumn = startColumn;
            int currentColumnWidth = GetColumnWidthInEmus(sheet.Columns[currentColumn]);
            while (remainingWidth >= currentColumnWidth)
            {
                remainingWidth -= currentColumnWidth;
                currentColumnWidth = GetColumnWidthInEmus(sheet.Columns[++currentColumn]);
            }

            return currentColumn;
        }

        /// <summary>
        /// Walks rows the same way, using the vertical DPI and row heights in points. For example,
        /// 100 px at 96 DPI is 952,500 EMUs, which fills exactly five 15 pt rows (190,500 EMUs
        /// each), so the result is startRow + 5 with an offset of 0.
        /// </summary>
        private static int GetEndRow(ExcelSheetWriter sheet, Image image, int startRow, out int remainingHeight)
        {
            remainingHeight = (int)((image.Height * emusPerInch) / image.VerticalResolution);

            int currentRow = startRow;
            int currentRowHeight = GetRowHeightInEmus(sheet[currentRow]);
            while (remainingHeight >= currentRowHeight)
            {
                remainingHeight -= currentRowHeight;
                currentRowHeight = GetRowHeightInEmus(sheet[++currentRow]);
            }

            return currentRow;
        }

        /// <summary>
        /// Truncates to whole EMUs; for example, a width of 8.43 characters gives 562,281.
        /// </summary>
        private static int GetColumnWidthInEmus(ExcelColumnWriter column)
        {
            return (int)(emusPerChar * column.Width);
        }

        /// <summary>
        /// Truncates to whole EMUs; for example, 15 points gives 190,500.
        /// </summary>
        private static int GetRowHeightInEmus(ExcelRowWriter row)
        {
            return (int)(emusPerPoint * row.Height);
        }
    }
}
