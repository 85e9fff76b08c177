/*
 * Runs a webcam scanner for the six faces of a cube. Each Capture call reads one frame and looks
 * for a 3x3 grid of square stickers using edge detection and contour filtering. It then either
 * samples sticker colors into a smoothed preview or, in calibration mode, samples the center
 * sticker to build a color palette. Key codes passed to Capture choose the action, and scanned
 * faces collect in result_state keyed by side name, which set_result_notation converts and saves
 * through Config. Init must run before Capture, and the shared frame Mat is the canvas every draw
 * method paints on before it is pushed to a WPF Image.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using OpenCvSharp;
using OpenCvSharp.WpfExtensions;
using Application = System.Windows.Application;

namespace WebcamApp
{
    class Webcam
    {
        // Captured RAW frame
        private Mat frame = new Mat();
        // Transformations
        private Mat grayFrame = new Mat();
        /// <summary>
        /// The edge-pipeline Mats are reused across frames; Capture fills gray, blurred, Canny and
        /// dilated in that order, and Dispose releases each one.
        /// </summary>
        private Mat blurredFrame = new Mat();
        private Mat cannyFrame = new Mat();
        private Mat dilatedFrame = new Mat();

        // Camera accessor
        private VideoCapture cam;

        // Colors
        private Scalar COLOR_PLACEHOLDER = new Scalar(150, 150, 150);
        /// <summary>
        /// Scalar components follow OpenCV's B, G, R order, matching the frames VideoCapture
        /// returns; this is the 2 px outline color drawn around detected stickers.
        /// </summary>
        private Scalar STICKER_CONTOUR_COLOR = new Scalar(36, 255, 12);

        // Mini sticker area
        private const int MINI_STICKER_AREA_TILE_SIZE = 14;
        /// <summary>
        /// Mini net tiles are 14 px squares at a 16 px pitch; the tile size is also the horizontal
        /// inset used when sampling a sticker's color.
        /// </summary>
        private const int MINI_STICKER_AREA_TILE_GAP = 2;
        private const int MINI_STICKER_AREA_OFFSET = 20;

        // Sticker area
        private const int STICKER_AREA_TILE_SIZE = 30;
        /// <summary>
        /// Large preview and snapshot grids use 30 px tiles with 4 px gaps, a 34 px pitch, so a 3x3
        /// block spans 98 px.
        /// </summary>
        private const int STICKER_AREA_TILE_GAP = 4;
        private const int STICKER_AREA_OFFSET = 20;

        // Font
        private const int TEXT_SIZE = 18;

        // Error codes
        public const int E_INCORRECTLY_SCANNED = 1;
        public const int E_COLORS_NO_MATCH = 2;
        public const int E_ALREADY_SOLVED = 3;
        public const int E_RETRY_END = 4;
        public const int E_CANCEL_END = -1;

        // Keys
        public const int KEY_SAVE = 62;
        /// <summary>
        /// These values are compared against the key argument of Capture; KEY_END also stops the
        /// probe loop in check_camera_connection_display.
        /// </summary>
        public const int KEY_END = 48;
        public const int KEY_RECOVER = 61;
        public const int KEY_CALIBRATE = 46;
        public const int KEY_OMIT = 6;
        public const int KEY_BACK = 2;
        public const int KEY_FACE = 10;

        // Calibration
        private bool calibrate_mode = false;
        /// <summary>
        /// done_calibrating becomes true once every GridTable side has a calibrated color;
        /// update_preview becomes true after the first preview update and gates snapshot saving;
        /// the index points into both GridTable and SideGuidance.
        /// </summary>
        private bool done_calibrating = false;
        private bool update_preview = false;
        private int current_color_to_calibrate_index = 0;
        // Color guidance
        public static string[] SideGuidance = new string[] {
                CubeCapture.Properties.Resources.L_FRONT,
                CubeCapture.Properties.Resources.L_RIGHT,
                CubeCapture.Properties.Resources.L_BACK,
                CubeCapture.Properties.Resources.L_LEFT,
                CubeCapture.Properties.Resources.L_DOWN,
                CubeCapture.Properties.Resources.L_UP,
        };
        /// <summary>
        /// Each side's name with its column and row in a 4x3 unfolded net; the array order is also
        /// the calibration order, the label order of the calibrated swatches, and the index space
        /// for the integers in face_data.
        /// </summary>
        public static CubeCompos[] GridTable = new CubeCompos[] {
            new CubeCompos("FRONT", 1, 1),
            new CubeCompos("RIGHT", 2, 1),
            new CubeCompos("BACK", 3, 1),
            new CubeCompos("LEFT", 0, 1),
            new CubeCompos("DOWN", 1, 2),
            new CubeCompos("UP", 1, 0),
        };

        // From cube side to the corresponding average
        public static List <int[]> face_data = new List<int[]>();
        /// <summary>
        /// Keyed by sticker position 0 to 8, each list holds recent closest-palette samples that
        /// are voted into a preview color.
        /// </summary>
        private Dictionary<int, List<Scalar>> average_sticker_colors = new Dictionary<int, List<Scalar>>();

        // Resulting state
        private SideState result_state = new SideState();
        public SideState ResultState { get { return result_state; } }
        /// <summary>
        /// Actual frame size read back in Init; draw_2d_cube_state uses it to anchor the mini net
        /// to the bottom right corner.
        /// </summary>
        private int width, height;

        // Calibrated colors
        private ColorList calibrated_colors = new ColorList();

        // Snapshot state
        private Scalar[] snapshot_state = {
            new Scalar(255, 255, 255), new Scalar(255, 255, 255), new Scalar(255, 255, 255),
            new Scalar(255, 255, 255), new Scalar(255, 255, 255), new Scalar(255, 255, 255),
            new Scalar(255, 255, 255), new Scalar(255, 255, 255), new Scalar(255, 255, 255),
        };

        // Preview state
        private Scalar[] preview_state = {
            new Scalar(255, 255, 255), new Scalar(255, 255, 255), new Scalar(255, 255, 255),
            new Scalar(255, 255, 255), new Scalar(255, 255, 255), new Scalar(255, 255, 255),
            new Scalar(255, 255, 255), new Scalar(255, 255, 255), new Scalar(255, 255, 255),
        };
        /// <summary>
        /// Scratch list for find_contours; it is cleared on each call and may be replaced by the
        /// winning bucket list.
        /// </summary>
        List<Rect> final_contours = new List<Rect>();
        /// <summary>
        /// Device index opened by Init; check_camera_connection_display reports which of the
        /// indices 0 to 4 deliver frames.
        /// </summary>
        public static int CameraID = 0;
        public enum GUIDANCE
        {
            SCANNED_SIDE, CALIBRATED_END, CALIBRATION_COLOR, CALIBRATED_COLOR
        }
        public delegate void EventGuidanceHandler(object sender, (GUIDANCE,string) arg);
        /// <summary>
        /// Raised by guidance() on the WPF dispatcher with a kind and a text payload, such as the
        /// scanned side count or a side label.
        /// </summary>
        public event EventGuidanceHandler Guidance;
        public Webcam()
        {
        }

        /// <summary>
        /// Initializes Config and ColorDetection before opening the camera, then requests 640x480.
        /// Returns false when the device does not open or when any step throws, so Capture must not
        /// be called after a false result.
        /// </summary>
        public bool Init(System.Drawing.Color[] colors)
        {
            try
            {
                // Assign once from Config
                Config.__init__();
                // Assign once
                ColorDetection.__init__(colors);
                // Capture
                cam = new VideoCapture(CameraID, VideoCaptureAPIs.ANY);
                if (!cam.IsOpened())
                {
                    return false;
                }
                cam.Set(VideoCaptureProperties.FrameWidth, 640);
                cam.Set(VideoCaptureProperties.FrameHeight, 480);

                // The size is read back instead of assuming the requested 640x480, because the
                // later layout math needs the real frame dimensions.
                width = (int)cam.Get(VideoCaptureProperties.FrameWidth);
                height = (int)cam.Get(VideoCaptureProperties.FrameHeight);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Paints a 3x3 block on frame in row-major order, reading stickers[0] through stickers[8].
        /// Tile (x, y) starts 34 px per step from the offset; with offset 20, x = 2 spans 88 to
        /// 118. Each tile is a filled black square whose 1 px inset is filled with what
        /// get_prominent_color returns for the sample, with gray as the placeholder argument.
        /// </summary>
        public void draw_stickers(Scalar[] stickers, int offset_x, int offset_y)
        {
            int index = 0;
            for (int y = 0; y < 3; y++)
            {
                for (int x = 0; x < 3; x++)
                {
                    int _x1 = offset_x + STICKER_AREA_TILE_SIZE * x + STICKER_AREA_TILE_GAP * x;
                    int _y1 = offset_y + STICKER_AREA_TILE_SIZE * y + STICKER_AREA_TILE_GAP * y;
                    int _x2 = _x1 + STICKER_AREA_TILE_SIZE;
                    int _y2 = _y1 + STICKER_AREA_TILE_SIZE;

                    // BG
                    Cv2.Rectangle(frame,
                        new Point(_x1, _y1),
                        new Point(_x2, _y2),
                        new Scalar(0, 0, 0),
                        thickness: -1
                    );
                    // FG
                    Cv2.Rectangle(frame,
                        new Point(_x1 + 1, _y1 + 1),
                        new Point(_x2 - 1, _y2 - 1),
                        color: ColorDetection.get_prominent_color(stickers[index], COLOR_PLACEHOLDER),
                        thickness: -1
                    );
                    index++;
                }
            }
        }
        public void draw_preview_stickers()
        {
            draw_stickers(preview_state, STICKER_AREA_OFFSET, STICKER_AREA_OFFSET);
        }

        public void draw_snapshot_stickers()
        {
            // The snapshot block sits below the preview block, at 20 + 108 + 10 = 138 px from the
            // top.
            int vertical_offset = STICKER_AREA_OFFSET + 108 + 10; // Title size + landmark offset
            draw_stickers(snapshot_state, STICKER_AREA_OFFSET, vertical_offset);
        }

        /// <summary>
        /// Returns exactly nine sticker rectangles sorted row by row, so index 4 is the center, or
        /// an empty list when no 3x3 grid is found. It first keeps up to nine square-like
        /// quadrilaterals, then checks that they form a grid around one of them.
        /// </summary>
        public List<Rect> find_contours(InputArray dilatedFrame)
        {
            Point[][] contours;
            contours = Cv2.FindContoursAsArray(
                image: dilatedFrame,
                mode: RetrievalModes.Tree,
                method: ContourApproximationModes.ApproxSimple
            );

            final_contours.Clear();
            for (int i = 0; i < contours.Length; i++)
            {
                Point[] contour = contours[i];
                double peri = Cv2.ArcLength(curve: contour, closed: true);
                // An epsilon of 10% of the perimeter collapses slightly rounded or noisy sticker
                // outlines to four vertices, so they pass the approx.Length == 4 test.
                Point[] approx = Cv2.ApproxPolyDP(curve: contour, epsilon: 0.1 * peri, closed: true);

                if (approx.Length == 4)
                {
                    double area = Cv2.ContourArea(contour, false);
                    Rect roi = Cv2.BoundingRect(approx);

                    float aspect_ratio = (float)roi.Width / roi.Height;
                    // Keeps near-square boxes 30 to 60 px wide whose contour fills enough of the
                    // box. For example, a 40x40 box with contour area 1000 gives 1000 / 1600 =
                    // 0.625, which passes; an outline of area 500 gives 0.31, which is rejected.
                    if (
                        0.8 <= aspect_ratio && 1.2 >= aspect_ratio // Square
                        && roi.Width >= 30 && roi.Width <= 60 // In valid range
                        && (area / (roi.Width * roi.Width)) > 0.4
                    )
                    {
                        final_contours.Add(roi);
                    }
                }
                // Candidates are added one at a time, so the loop stops with exactly nine; later
                // contours in the tree are never examined.
                if (9 <= final_contours.Count)
                {
                    break;
                }
            }

            if (9 > final_contours.Count)
            {
                return new List<Rect>();
            }

            // Make another loop; This time it is guaranteed to have atleast 9 squares
            bool final_contours_valid = false;
            // Each of the nine candidates gets its own bucket; every slot is filled because
            // final_contours holds exactly nine here.
            List<Rect>[] buckets = new List<Rect>[9];
            int bucket_index = 0;
            foreach (Rect contour in final_contours)
            {
                int x = contour.X;
                int y = contour.Y;
                int w = contour.Width;
                int h = contour.Height;

                buckets[bucket_index] = new List<Rect>();
                // Center of the current contour
                double center_x = x + w / 2.0;
                double center_y = y + h / 2.0;

                // The probe points sit 1.5 widths or heights from the center, where the neighbors
                // of a middle sticker would be if the gap is about half a sticker.
                double spread = 1.5;

                // Generate 8 additional points around the current center
                Point[] centers = new Point[] {
                    new Point(center_x - w * spread, center_y - h * spread),
                    new Point(center_x, center_y - h * spread),
                    new Point(center_x + w * spread, center_y - h * spread),
                    new Point(center_x - w * spread, center_y),
                    new Point(center_x, center_y),
                    new Point(center_x + w * spread, center_y),
                    new Point(center_x - w * spread, center_y + h * spread),
                    new Point(center_x, center_y + h * spread),
                    new Point(center_x + w * spread, center_y + h * spread)
                };

                // Check containments on all 9 points
                foreach (Rect _contour in final_contours)
                {
                    // A rectangle is added once for every probe point strictly inside it, so a
                    // bucket reaches nine entries only when the nine points hit rectangles
                    // (repeats included), as happens when this candidate is the grid's center.
                    foreach (Point center in centers)
                    {
                        if (
                            _contour.X < center.X && _contour.Y < center.Y && // A contour's left edge contains the point
                            _contour.X + _contour.Width > center.X && _contour.Y + _contour.Height > center.Y // A contour's right edge contains the point
                        )
                        {
                            buckets[bucket_index].Add(_contour);
                        }
                    }
                }
                bucket_index++;
            }

            // The first bucket with exactly nine entries wins and replaces final_contours; a
            // center outside the grid leaves probes uncovered and falls short of nine.
            foreach (List<Rect> bucket in buckets)
            {
                if (9 == bucket.Count)
                {
                    final_contours_valid = true;
                    final_contours = bucket;
                    break;
                }
            }
            // None of the possible squares matched to be a sticker
            if (!final_contours_valid)
            {
                return new List<Rect>();
            }

            // Contours are present in unstable order; Sort them
            List<Rect> ordered_contours_by_y = final_contours.OrderBy(n => n.Y).ToList();
            List<Rect> slices = ordered_contours_by_y.Skip(0).Take(3).OrderBy(n => n.X).ToList();
            slices.AddRange(ordered_contours_by_y.Skip(3).Take(3).OrderBy(n => n.X).ToList());
            slices.AddRange(ordered_contours_by_y.Skip(6).Take(3).OrderBy(n => n.X).ToList());
            return slices;
        }

        /// <summary>
        /// Counts every color across all stored faces and returns true only if each distinct color
        /// appears exactly nine times. With no faces the count is empty and the result is true; a
        /// complete scan has six colors times nine.
        /// </summary>
        public bool scanned_successfully()
        {
            Dictionary<Scalar, int> stats = new Dictionary<Scalar, int>();
            foreach (SideColor item in result_state.Data)
            {
                foreach (Scalar color in item.colors)
                {
                    if (!stats.ContainsKey(color))
                    {
                        stats[color] = 1;
                    }
                    else
                    {
                        stats[color]++;
                    }
                }
            }
            // check if all colors exist exactly 9 times
            List<Scalar> extras = new List<Scalar>();
            foreach (KeyValuePair<Scalar, int> kv in stats)
            {
                if (9 != kv.Value)
                {
                    extras.Add(kv.Key);
                }
            }
            return extras.Count == 0;
        }

        /// <summary>
        /// Outlines the stickers on frame; in calibration mode only the center rectangle at index 4
        /// is drawn, so the list must hold at least five entries.
        /// </summary>
        public void draw_contours(List<Rect> contours)
        {
            if (calibrate_mode)
            {
                Cv2.Rectangle(frame,
                    new Point(contours[4].X, contours[4].Y),
                    new Point(contours[4].X + contours[4].Width, contours[4].Y + contours[4].Height),
                    STICKER_CONTOUR_COLOR,
                    thickness: 2
                );
                return;
            }
            // In bulk
            foreach (Rect contour in contours)
            {
                Cv2.Rectangle(frame,
                    new Point(contour.X, contour.Y),
                    new Point(contour.X + contour.Width, contour.Y + contour.Height),
                    STICKER_CONTOUR_COLOR,
                    thickness: 2
                );
            }
        }

        /// <summary>
        /// For each sticker position, stores the closest palette color of the current frame and
        /// appends it as a sample. Once a position holds eight samples, the next call sets the
        /// preview to the most frequent sample and clears the list, without sampling that frame.
        /// The preview therefore settles on a voted color every ninth frame, with raw values shown
        /// in between.
        /// </summary>
        public void update_preview_state(List<Rect> contours)
        {
            int TEMPORAL_AVERAGE_NUMBER = 8;
            int i = 0;
            foreach (var contour in contours)
            {
                int x = contour.X;
                int y = contour.Y;
                int w = contour.Width;
                int h = contour.Height;
                if (average_sticker_colors.ContainsKey(i) && average_sticker_colors[i].Count == TEMPORAL_AVERAGE_NUMBER)
                {
                    // There are enough color values in the list
                    // Count each value's appearances
                    Dictionary<Scalar, int> counts = new Dictionary<Scalar, int>();
                    foreach (Scalar rgb in average_sticker_colors[i])
                    {
                        if (counts.ContainsKey(rgb))
                        {
                            counts[rgb]++;
                        }
                        else
                        {
                            counts[rgb] = 1;
                        }
                    }
                    // Get the most common appeared value
                    Scalar most = new Scalar(0);
                    // Starting at int.MinValue guarantees the first entry wins; because the
                    // comparison is strict, a tie keeps the first color reached while enumerating
                    // counts.
                    int most_count = int.MinValue;
                    foreach (var item in counts)
                    {
                        if (most_count < item.Value)
                        {
                            most_count = item.Value;
                            most = item.Key;
                        }
                    }
                    
                    // Clearing the samples restarts the eight-sample window for this position.
                    average_sticker_colors[i].Clear();
                    preview_state[i] = most;
                    i++;
                    continue;
                }

                // Samples inside the sticker, 7 px in from the top and bottom and 14 px in from
                // each side. With w = 40 that is a 12 px wide column range; at the 30 px minimum
                // it narrows to 2 px.
                Scalar closest_color = ColorDetection.get_closest_color(
                        ColorDetection.get_dominant_color(frame[new Range(y + 7 /* Avoiding contour edges */, y + h - 7), new Range(x + MINI_STICKER_AREA_TILE_SIZE, x + w - MINI_STICKER_AREA_TILE_SIZE)])
                    ).Item2;
                preview_state[i] = closest_color;
                if (average_sticker_colors.ContainsKey(i))
                {
                    average_sticker_colors[i].Add(closest_color);
                }
                else
                {
                    average_sticker_colors.Add(i, new List<Scalar>() { closest_color });
                }
                i++;
            }
            update_preview = true;
        }

        /// <summary>
        /// Freezes the current preview as the snapshot and stores it as a scanned face. The face
        /// key is the palette name closest to the center sticker, so scanning the same face again
        /// overwrites it.
        /// </summary>
        public void update_snapshot_state()
        {
            Array.Copy(preview_state, snapshot_state, 9);
            string obtained_side = ColorDetection.get_closest_color(snapshot_state[4]).Item1;

            // Get notation from stage state
            result_state.Set(obtained_side, snapshot_state);

            draw_snapshot_stickers();
        }

        /// <summary>
        /// Copies all the values from face_data
        /// </summary>
        public void face_update()
        {
            // Nothing happens when face_data is empty; arrays that do not hold exactly nine
            // entries are skipped.
            if (face_data.Count == 0)
            {
                return;
            }
            foreach (int[] face in face_data)
            {
                if(face.Length == 9)
                {
                    // face[4] is the center sticker, so its GridTable name becomes the side key;
                    // each entry is a GridTable index mapped to that side's palette color.
                    string obtained_side = GridTable[face[4]].name;

                    Scalar[] face_colors = new Scalar[9];

                    for (int i = 0; i < 9; i++)
                    {
                        face_colors[i] = ColorDetection.cube_color_palette.Get(GridTable[face[i]].name);
                    }
                    result_state.Set(obtained_side, face_colors);
                    draw_snapshot_stickers();
                }
            }
           
        }

        public bool delete_face(string name)
        {
            // Returns whatever result_state.Del reports for removing the named side.
            return result_state.Del(name);
        }

        // Render the provided text at the provided position with the provided color and size
        public void render_text(string text, Point pos, Scalar color, int size)
        {
            // The font scale is size / 30, so TEXT_SIZE 18 draws at scale 0.6.
            Cv2.PutText(frame, text, pos, HersheyFonts.HersheyTriplex, size / 30.0,
                            color, lineType: LineTypes.AntiAlias);
        }
        public void guidance(GUIDANCE guid, string msg)
        {
            // Raises Guidance synchronously on the WPF dispatcher so handlers can update UI
            // controls; nothing is raised when there is no current Application.
            Application.Current?.Dispatcher.Invoke(() =>
            {
                Guidance?.Invoke(this, (guid, msg));  
            });
        }

        public void draw_scanned_sides()
        {
            // Draw scanned sides
            this.guidance(GUIDANCE.SCANNED_SIDE, $"{this.result_state.Data.Count}");
        }

        public void draw_current_color_to_calibrate()
        {
            // Draw notification at bottom center of screen
            if (!done_calibrating)
            {
                // The guidance text comes from SideGuidance at the current calibration index,
                // which follows GridTable order.
                this.guidance(GUIDANCE.CALIBRATION_COLOR, SideGuidance[current_color_to_calibrate_index]);
            }
        }

        /// <summary>
        /// Draws the calibrated colors as a vertical stack of 30 px swatches at x 90 to 120,
        /// starting at y 20, with a side label to the left of each one.
        /// </summary>
        public void draw_calibrated_colors()
        {
            int offset_y = STICKER_AREA_OFFSET,
                _vindex = 0,
                _vsize = 30
            ;
            int offset_x = 90;
            foreach (CubeColor color in calibrated_colors.Data)
            {
                int _y1 = offset_y + _vsize * _vindex;
                int _x2 = offset_x + _vsize;
                int _y2 = _y1 + _vsize;

                // BG
                Cv2.Rectangle(frame,
                    new Point(offset_x, _y1),
                    new Point(_x2, _y2),
                    new Scalar(0, 0, 0),
                    thickness: -1
                );
                // FG
                Cv2.Rectangle(frame,
                    new Point(offset_x + 1, _y1 + 1),
                    new Point(_x2 - 1, _y2 - 1),
                    color.color,
                    thickness: -1
                );
                // The label is taken from GridTable by list position, not from color.name, and its
                // baseline is placed at 15 + 6 = 21 px below the swatch top to center the text.
                render_text(GridTable[_vindex].name, new Point(STICKER_AREA_OFFSET, _y1 + _vsize / 2 + TEXT_SIZE / 3),
                    ColorDetection.side_color(color.name), TEXT_SIZE);
                _vindex++;
            }
        }

        /// <summary>
        /// Entering calibration clears both the calibrated colors and every scanned face, since
        /// faces scanned with the old palette may not match the new one.
        /// </summary>
        public void reset_calibrate_mode()
        {
            calibrated_colors.Data.Clear();
            current_color_to_calibrate_index = 0;
            done_calibrating = false;
            result_state.Data.Clear();
        }

        public void draw_2d_cube_state()
        {
            int padding = 6;
            // A face block spans three 14 px tiles at a 16 px pitch (2*16+14 = 46 px), with 6 px
            // between blocks.
            int _vsize = MINI_STICKER_AREA_TILE_SIZE * 3 + MINI_STICKER_AREA_TILE_GAP * 2;
            // With a 640x480 frame, the 4x3 net of 46 px blocks with 6 px gaps starts at x = 640 -
            // 184 - 18 - 20 = 418 and y = 480 - 138 - 12 - 20 = 310.
            int offset_x = width - _vsize * 4 - padding * 3 - STICKER_AREA_OFFSET /* Right window */;
            int offset_y = height - _vsize * 3 - padding * 2 - STICKER_AREA_OFFSET /* Left top window */;

            foreach (CubeCompos vertex in GridTable)
            {
                int side_count = 0;
                for (int y = 0; y < 3; y++)
                {
                    for (int x = 0; x < 3; x++)
                    {
                        // 14 * x / 7 uses integer division to add 2x, giving a 16 px pitch: x = 2
                        // lands at 28 + 4 = 32 px within the block.
                        int _vx1 = offset_x
                            + MINI_STICKER_AREA_TILE_SIZE * x + MINI_STICKER_AREA_TILE_SIZE * x / 7 /* Get horizontal gap / 2 */
                            + (_vsize + padding) * vertex.x; // Render along vertex
                        int _vy1 = offset_y
                            + MINI_STICKER_AREA_TILE_SIZE * y + MINI_STICKER_AREA_TILE_SIZE * y / 7 /* Get vertical gap / 2 */
                            + (_vsize + padding) * vertex.y; // Render along vertex
                        int _vx2 = _vx1 + MINI_STICKER_AREA_TILE_SIZE;
                        int _vy2 = _vy1 + MINI_STICKER_AREA_TILE_SIZE;


                        Scalar color = COLOR_PLACEHOLDER;
                        // In progress
                        if (1 == x && 1 == y)
                        {
                            // The middle is fixated the color of the side letter
                            color = ColorDetection.side_color(vertex.name);
                        }
                        else
                        {
                            // Check if there are any result
                            Scalar[] state = result_state.Get(vertex.name);
                            if (state != null)
                            {
                                // side_count runs from 0 to 8 over the stored face, including
                                // index 4, whose stored value is ignored in favor of the side
                                // color.
                                color = ColorDetection.get_prominent_color(state[side_count], COLOR_PLACEHOLDER);
                            }
                        }
                        // BG
                        Cv2.Rectangle(frame,
                            new Point(_vx1, _vy1),
                            new Point(_vx2, _vy2),
                            new Scalar(0, 0, 0),
                            thickness: -1
                        );
                        // FG
                        Cv2.Rectangle(frame,
                            new Point(_vx1 + 1, _vy1 + 1),
                            new Point(_vx2 - 1, _vy2 - 1),
                            color: color,
                            thickness: -1
                        );
                        side_count++;
                    }
                }
            }
        }

        /// <summary>
        /// Converts each stored face to nine notation strings keyed by side name and returns the
        /// result of saving them through Config.
        /// </summary>
        public bool set_result_notation()
        {
            Dictionary<string, string[]> result = new Dictionary<string, string[]>();
            foreach (var item in result_state.Data)
            {
                result[item.name] = new string[9];
            }
            foreach (KeyValuePair<string, string[]> kv in result)
            {
                int index = 0;
                foreach (Scalar rgb in result_state.Get(kv.Key))
                {
                    result[kv.Key][index] = ColorDetection.convert_bgr_to_notation(GridTable, rgb);
                    index++;
                }
            }
            return Config.save_result_data(result);
        }

        /// <summary>
        /// Returns true only when every sticker on each of the six GridTable sides matches its
        /// center, and expects a stored state for each side.
        /// </summary>
        public bool state_already_solved()
        {
            // Check whether the cube is already good and no need for modification
            foreach (CubeCompos item in GridTable)
            {
                Scalar[] _state = result_state.Get(item.name);
                Scalar _oc = _state[4];
                foreach (Scalar oc in _state)
                {
                    // One sticker that differs from the center is enough to show the side is
                    // unsolved, so the check stops at the first mismatch.
                    if (_oc != oc) // Not solved; because even one-same not possible in a solved side
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Saving the notation requires at least four scanned faces; with fewer, it returns false
        /// without writing.
        /// </summary>
        public bool check_Predictface()
        {
            if (result_state.Data.Count < 4)
            {
                return false;
            }
            // All is ready
            return set_result_notation();
        }

        /// <summary>
        /// Processes one frame for the given key and returns 0 when KEY_END ends, 2 when the key is
        /// 0, and 1 otherwise. A frame is always read first; the end, calibrate-toggle and face
        /// keys return before any detection or drawing, so that frame is never shown.
        /// </summary>
        public int Capture(System.Windows.Controls.Image ImageData, int key)
        {
            cam.Read(frame);
            // Special cases
            if (KEY_END == key)
            {
                return 0;
            }
            if (KEY_CALIBRATE == key)
            {
                // Turning calibration on resets progress and clears scanned faces; turning it off
                // keeps whatever was calibrated.
                calibrate_mode = !calibrate_mode;
                if (calibrate_mode)
                {
                    reset_calibrate_mode();
                }
                return 1;
            }
            if(KEY_FACE == key)
            {
                // face_update loads faces from the static face_data instead of the camera.
                face_update();
                return 1;
            }

            // Calibrate transitions
            if (calibrate_mode)
            {
                // Save & Next
                if (KEY_OMIT == key)
                {
                    // Once calibration is done, this key leaves calibration mode. Before that, it
                    // accepts the current palette color for the side without sampling and moves to
                    // the next side.
                    if (done_calibrating)
                    {
                        calibrate_mode = false;
                    }
                    else
                    {
                        CubeCompos current_color_to_calibrate = GridTable[current_color_to_calibrate_index];
                        Scalar current_color = ColorDetection.cube_color_palette.Get(current_color_to_calibrate.name);
                        calibrated_colors.Set(current_color_to_calibrate.name, current_color);

                        next_calibrate();
                    }
                    return 1;
                }
                // Back
                if (KEY_BACK == key)
                {
                    // Steps back one side and removes any stored color for it; at index 0 nothing
                    // changes.
                    if (0 < current_color_to_calibrate_index)
                    {
                        done_calibrating = false;
                        current_color_to_calibrate_index--;
                        CubeCompos back_color = GridTable[current_color_to_calibrate_index];
                        CubeColor prev_color = calibrated_colors.Data.Find(n => n.name == back_color.name);
                        if (prev_color != null)
                        {
                            calibrated_colors.Data.Remove(prev_color);
                        }
                    }
                    return 1;
                }
            }
            else // Stage state manipulation
            {
                // Save to front-side (preview state => snapshot stage state)
                if (KEY_SAVE == key && update_preview)
                {
                    // Saving needs at least one preview update, otherwise the initial white
                    // placeholders would be stored as a face.
                    update_snapshot_state();
                }
                // Recover from current result
                if (KEY_RECOVER == key)
                {
                    // Replaces the scanned faces with the stored result from Config; the mini net
                    // is also redrawn later in this call.
                    this.result_state = Config.get_result_state();
                    draw_2d_cube_state();
                }
            }

            // Transform raw frame
            Cv2.CvtColor(frame, grayFrame, ColorConversionCodes.BGR2GRAY);
            // Grayscale, a 3x3 blur and Canny with thresholds 30 and 60 produce the sticker edges
            // used to find contours.
            Cv2.Blur(grayFrame, blurredFrame, new Size(3, 3), borderType: BorderTypes.Default);
            Cv2.Canny(blurredFrame, cannyFrame, 30, 60);
            var kernel = Cv2.GetStructuringElement(MorphShapes.Rect, new Size(9, 9));
            // A 9x9 dilation thickens and joins broken edges, so each sticker border becomes a
            // closed contour that find_contours can approximate as a square.
            Cv2.Dilate(cannyFrame, dilatedFrame, kernel);

            // Find contours; Center contour is the index 4
            List<Rect> contours = find_contours(dilatedFrame);

            // Sticker-like contours are present
            if (9 == contours.Count)
            {
                // Draw contours on square stickers
                draw_contours(contours);

                if (calibrate_mode)
                {
                    // Center color
                    if (KEY_SAVE == key && !done_calibrating)
                    {
                        CubeCompos current_color_to_calibrate = GridTable[current_color_to_calibrate_index];
                        int _x = contours[4].X;
                        int _y = contours[4].Y;
                        int _w = contours[4].Width;
                        int _h = contours[4].Height;

                        // Get dominant color
                        Scalar dominant_color = ColorDetection.get_dominant_color(frame[new Range(_y + 7, _y + _h - 7), new Range(_x + MINI_STICKER_AREA_TILE_SIZE, _x + _w - MINI_STICKER_AREA_TILE_SIZE)]);

                        // Calibration samples only the center sticker, using the same inset region
                        // as update_preview_state.
                        calibrated_colors.Set(current_color_to_calibrate.name, dominant_color);

                        // Set next item
                        if (!next_calibrate())
                        {
                            // next_calibrate has already advanced the index, so index - 1 names
                            // the side just sampled; when calibration finishes, CALIBRATED_END is
                            // sent instead.
                            guidance(GUIDANCE.CALIBRATED_COLOR, SideGuidance[current_color_to_calibrate_index - 1]);
                        }
                    }
                }
                else
                {
                    update_preview_state(contours);
                }
            }

            // Draw
            if (calibrate_mode)
            {
                draw_current_color_to_calibrate();
                draw_calibrated_colors();
            }
            else
            {
                draw_preview_stickers();
                draw_snapshot_stickers();
                draw_scanned_sides();
                draw_2d_cube_state();
            }

            // Show images
            // Invoke is synchronous, so the bitmap is built from frame before the next Read
            // overwrites the shared Mat.
            Application.Current.Dispatcher.Invoke(() =>
            {
                
                // Convert and draw immediately
                ImageData.Source = frame.ToWriteableBitmap();
            });
            // End 0, Continue 1, Command 2
            if (key == 0)
            {
                // A key of 0 reaches this point after the normal processing and drawing.
                return 2; // Go back to another page
            }
            return 1;
        }

        // Next calibrate color
        private bool next_calibrate()
        {
            // Set next color to scan
            current_color_to_calibrate_index++;
            // Calibration is done when the index reaches six, one past the last GridTable entry;
            // only then is the palette applied and saved to settings.
            done_calibrating = current_color_to_calibrate_index == GridTable.Length;

            // Save the current calibrated colors permanently
            if (done_calibrating)
            {
                ColorDetection.set_cube_color_pallete(calibrated_colors);
                Config.set_setting(ColorDetection.cube_color_palette);
                guidance(GUIDANCE.CALIBRATED_END, "");
            }
            return done_calibrating;
        }

        public void Dispose()
        {
            // Each Mat and the camera is released and then disposed; Dispose must come last, since
            // no member may be used after it.
            grayFrame.Release();
            blurredFrame.Release();
            cannyFrame.Release();
            dilatedFrame.Release();
            frame.Release();
            cam.Release();

            grayFrame.Dispose();
            blurredFrame.Dispose();
            cannyFrame.Dispose();
            dilatedFrame.Dispose();
            frame.Dispose();
            cam.Dispose();
        }

        /// <summary>
        /// Opens camera indices 0 to 4 in turn and returns those that deliver a frame. Each working
        /// camera is shown in grayscale in an OpenCV window until KEY_END is pressed or the elapsed
        /// seconds exceed 3. The shared frame Mat is overwritten, so this should not run alongside
        /// Capture.
        /// </summary>
        public List<int> check_camera_connection_display(bool save_flag = false)
        {
            List<int> l = new List<int>();
            for (int i = 0; i < 5; i++)
            {
                using VideoCapture temp_cam = new VideoCapture(i, VideoCaptureAPIs.ANY);
                if (temp_cam.Read(frame))
                {
                    DateTime _info_start_time = DateTime.Now;
                    do
                    {
                        var _seconds = DateTime.Now - _info_start_time;
                        temp_cam.Read(frame);

                        using Mat gray = new Mat();
                        Cv2.CvtColor(frame, gray, ColorConversionCodes.BGR2GRAY);

                        // Main command frame
                        if (3 < _seconds.Seconds)
                        {
                            // With save_flag set, the last grayscale frame of camera i is written
                            // to the work path as N_i.png before moving on.
                            if (save_flag)
                            {
                                Cv2.ImWrite(Path.Combine(CubeCapture.App.WorkPath, $"N_{i}.png"), gray);
                            }
                            break;
                        }
                        // Visual
                        Cv2.ImShow($"Camera Number: {i}", gray);
                        // WaitKey(1) also pumps the window events; masking with 0xFF keeps only
                        // the low byte for the comparison with KEY_END.
                        int key = Cv2.WaitKey(1) & 0xFF;
                        if (KEY_END == key)
                            break;
                    } while (true);

                    // clean up
                    temp_cam.Release();
                    // All OpenCV windows are closed before probing the next index, and the index
                    // is recorded as working.
                    Cv2.DestroyAllWindows();
                    l.Add(i);
                }
            }
            return l;
        }
    }
}
