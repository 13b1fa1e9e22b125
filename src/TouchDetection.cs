/*
 * Detects touches from depth frames by comparing each frame with a recorded background and
 * reporting the touches through the static Events API. analyzeDepthFrame is the per-frame entry
 * point, and it moves the shared singleton through three phases. First it collects a background
 * frame. Then it reads four corner touches on a fixed sensor row. Once calculateWallCalibration
 * has built depth bands called touch zones, it scans one sensor row per zone each frame. In a
 * zone, runs of foreground pixels are paired across frames, and updateTouch maps each pair to the
 * screen, while analyzeDepthFrame ages touches out and counts users after startWall.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Kinect;
using System.Windows;
using InputEvents;

namespace KinectStreams
{
    /// <summary>
    /// One depth band of the surface: index is the sensor row scanned for it, fromDepth is where
    /// its band starts, and xLeft..xRight are the columns scaled across the screen width.
    /// currentTouches holds candidates that are waiting for a second matching run.
    /// </summary>
    class TouchZone
    {
        public int index;
        public int fromDepth;
        public int xLeft;
        public int xRight;

        public List<TouchZoneTouch> currentTouches;

        public TouchZone(int index, int fromDepth, int xLeft, int xRight)
        {
            this.index = index;
            this.fromDepth = fromDepth;
            this.xLeft = xLeft;
            this.xRight = xRight;
            this.currentTouches = new List<TouchZoneTouch>();
        }

        /// <summary>
        /// Placeholder zone used while marking corners; its index of 0 is what sends
        /// isThereTouchInRow down the corner branch and drops the zone depth bound.
        /// </summary>
        public TouchZone()
        {
            index = 0;
            fromDepth = 0;
            xLeft = 0;
            xRight = 0;
            this.currentTouches = new List<TouchZoneTouch>();
        }

        /// <summary>
        /// This column span scales x to the screen width in updateTouch and also sets the 10%
        /// matching tolerance.
        /// </summary>
        public int pixelWidth()
        {
            return xRight - xLeft;
        }
    }

    /// <summary>
    /// Candidate touch inside one zone. framesWithoutTouch only ever grows, once per scan of its
    /// zone, so the candidate is dropped after three scans unless a second run joins it first and
    /// updateTouch consumes it.
    /// </summary>
    class TouchZoneTouch
    {
        public int framesWithoutTouch;
        public List<FrameTouch> touchFrames;

        public TouchZoneTouch()
        {
            framesWithoutTouch = 0;
            touchFrames = new List<FrameTouch>();
        }
    }

    /// <summary>
    /// A touch begun through Events, holding its id and its position at creation.
    /// framesWithoutTouch counts frames since the last update and ends the touch above 8;
    /// framesWithTouchStable grows only while updates stay near the old position, and it drives
    /// longpress.
    /// </summary>
    class TouchDetectionTouch
    {
        public uint touchId;

        public int X;
        public int Y;

        public int framesWithoutTouch;
        public int framesWithTouch;
        public int framesWithTouchStable;

        public TouchDetectionTouch(int x, int y, uint touchId)
        {
            this.touchId = touchId;
            X = x;
            Y = y;
            framesWithoutTouch = 0;
            framesWithTouch = 0;
            framesWithTouchStable = 0;
        }
    }

    public class TouchDetection
    {

        private static TouchDetection instance;

        /// <summary>
        /// Private so that the single instance comes only from Instance.
        /// </summary>
        private TouchDetection()
        {
            
        }

        /// <summary>
        /// Sensor row scanned for finger touches while the four corners are being marked.
        /// </summary>
        private const int ROW_TO_CHECK = 147;
        /// <summary>
        /// A pixel is foreground only if both it and its background value are valid depths and they
        /// differ by more than this.
        /// </summary>
        private const int MIN_DIFFERENCE = 65;
        /// <summary>
        /// Depth span of one touch zone, before sizeCalibration adds the per-zone share of the
        /// leftover.
        /// </summary>
        private const int TOUCHZONE_SIZE = 120;
        /// <summary>
        /// Serves two roles: the number of frames after the first that are merged into the
        /// background, and the depth margin before a zone's fromDepth below which pixels count as
        /// too near.
        /// </summary>
        private const int OVERLAY_SIZE = 50;
        /// <summary>
        /// Fraction of screen width or height; a touch farther than this from the closest active
        /// touch on either axis begins a new touch.
        /// </summary>
        private const double MIN_DIFF_FOR_SECOND_TOUCH = 0.2;
        /// <summary>
        /// Fraction of screen size; when an update is within it on both axes, the old position is
        /// kept so small jitter does not move the touch.
        /// </summary>
        private const double MIN_DIFF_TO_UPDATE_TOUCH = 0.042;

        

        /// <summary>
        /// Screen size rounded to a short; every coordinate sent to Events is scaled to these
        /// values.
        /// </summary>
        int screenResolutionX = Convert.ToInt16(SystemParameters.PrimaryScreenWidth);
        int screenResolutionY = Convert.ToInt16(SystemParameters.PrimaryScreenHeight);

        /// <summary>
        /// Built once by calculateWallCalibration, ordered from the nearest depth band to the
        /// farthest; the last zone gets the larger depth span.
        /// </summary>
        List<TouchZone> touchZones = new List<TouchZone>();

        /// <summary>
        /// Filled by touchHasFinished while marking corners; the fourth entry triggers
        /// calculateWallCalibration.
        /// </summary>
        List<CornerPoint> cornerPoints = new List<CornerPoint>();

        /// <summary>
        /// Overlay returned to the caller, four bytes per pixel. It is recopied from the input
        /// pixels each frame and painted by isThereTouchInRow.
        /// </summary>
        byte[] depthPixels = null;
        ushort[] depthFrameData = null;

        /// <summary>
        /// Near and far wall depths set by calculateWallCalibration; their difference maps depth to
        /// screen y.
        /// </summary>
        int topRowDepth = 0;
        int bottomRowDepth = 0;

        /// <summary>
        /// Set on the first frame; calibrate runs while it is true and clears it after enough
        /// frames.
        /// </summary>
        bool shouldCalibrate = false;
        int numberOfFramesUsedForCalibration = 0;

        /// <summary>
        /// Background depth frame; it stays null until the second call of analyzeDepthFrame.
        /// </summary>
        ushort[] calibratedDepthFrameData = null;

        /// <summary>
        /// True while corners are being marked; it switches isThereTouchInRow from the zones to
        /// ROW_TO_CHECK.
        /// </summary>
        bool calibratingWall = false;
        /// <summary>
        /// Rounded per-zone share of the leftover depth, added to the size of every zone.
        /// </summary>
        int sizeCalibration = 0;


        /// <summary>
        /// Runs found while marking one corner, collected across frames and rows; cleared when the
        /// corner is recorded.
        /// </summary>
        List<FrameTouch> curentTouch = new List<FrameTouch>();
        /// <summary>
        /// For each corner-marking frame with a touch, the topmost row that still shows it; the
        /// most frequent entry picks the corner's row.
        /// </summary>
        List<int> currentTouchDepthIndexesForCalibration = new List<int>();

        /// <summary>
        /// Touches begun through Events that are still alive; analyzeDepthFrame ages them out.
        /// </summary>
        List<TouchDetectionTouch> globalTouches = new List<TouchDetectionTouch>();


        bool shouldStartWall = false;

        /// <summary>
        /// One sample per frame of the live touch count, gathered after startWall to choose the
        /// number of users.
        /// </summary>
        List<int> numbersOfUsers = new List<int>();

        InputEvents.SimpleTouchReceiver application = null;
        
        /// <summary>
        /// Counts corner-mode row scans that found no run; any scan that finds a run resets it.
        /// </summary>
        int frameWithoutTouchCount = 0;

        /// <summary>
        /// Creates the instance on first access and initializes Events once, at that time.
        /// </summary>
        public static TouchDetection Instance
        {
            get
            {
                if(instance == null)
                {
                    instance = new TouchDetection();
                    Events.initialize();
                    Console.WriteLine("Touch detection has been initialized with resolution " + instance.screenResolutionX + " x " + instance.screenResolutionY);
                }
                return instance;
            }
        }

        /// <summary>
        /// Arms user counting: from the first frame with a live touch, analyzeDepthFrame samples
        /// the touch count and later hands the result to app.
        /// </summary>
        public void startWall(InputEvents.SimpleTouchReceiver app)
        {
            shouldStartWall = true;
            application = app;
            Events.setSimpleTouchReceiver(application);
        }

        /// <summary>
        /// Builds the background. The first call copies the frame; each later call fills only those
        /// pixels still invalid in the background, so a value that is already valid is kept. The
        /// counter advances after each call, so the call that sees OVERLAY_SIZE (the 51st frame)
        /// merges its frame, ends calibration, starts corner marking and returns true.
        /// </summary>
        bool calibrate(ushort[] depthFrameData)
        {
            if (numberOfFramesUsedForCalibration > 0)
            {
                for (int i = 0; i < depthFrameData.Length; i++)
                {
                    if ((isDepthValid(calibratedDepthFrameData[i]) == false && isDepthValid(depthFrameData[i])))
                    {
                        calibratedDepthFrameData[i] = depthFrameData[i];
                    }
                }
                if (numberOfFramesUsedForCalibration == OVERLAY_SIZE)
                {
                    shouldCalibrate = false;
                    calibratingWall = true;
                    return true;
                }
            }
            else
            {
                calibratedDepthFrameData = new ushort[depthFrameData.Length];
                for (int i = 0; i < depthFrameData.Length; i++)
                {
                    calibratedDepthFrameData[i] = depthFrameData[i];
                }
            }
            numberOfFramesUsedForCalibration++;
            return false;
        }


        /// <summary>
        /// Records one corner from the runs in curentTouch. Only runs on the most frequent top row
        /// in currentTouchDepthIndexesForCalibration are averaged, with ties going to the smaller
        /// row; for example, top rows 140, 140, 141 select 140. Outside corner marking it changes
        /// nothing.
        /// </summary>
        void touchHasFinished(TouchZone touchZone)
        {
            if (calibratingWall)
            {
                frameWithoutTouchCount = 0;
                // A corner with a single run is discarded without being recorded.
                if (curentTouch.Count == 1)
                {
                    curentTouch.Clear();
                    return;
                }
            }

            int numberOfTouches = 0;
            int averageDepth = 0;
            int averageXPixels = 0;

            if (calibratingWall)
            {
                var mostCalibratedIndex = currentTouchDepthIndexesForCalibration.GroupBy(x => x)
                    .OrderByDescending(x => x.Count())
                    .ThenBy(x => x.Key)
                    .Select(x => (int?)x.Key)
                    .FirstOrDefault();

                if (mostCalibratedIndex.HasValue == false)
                {
                    return;
                }

                int topCalibrationIndex = mostCalibratedIndex.Value;

                foreach (var frame in curentTouch)
                {
                    if (frame.row == topCalibrationIndex)
                    {
                        numberOfTouches++;
                        averageDepth += frame.averageDepth;

                        // touchIndexes hold flat frame indexes, so the midpoint modulo 512 is the
                        // run's centre column. Example: row 147, columns 200..210 are indexes
                        // 75464..75474, whose midpoint 75469 gives column 205.
                        averageXPixels += (frame.touchIndexes.First() + frame.touchIndexes.Last()) / 2 % 512;
                    }
                }
                averageDepth = averageDepth / numberOfTouches;
                averageXPixels = averageXPixels / numberOfTouches;

                Console.WriteLine(DateTime.Now.ToString("HH:mm:ss tt") + " Touch has finished X pixels: " + averageXPixels + " Y depth: " + averageDepth);
                cornerPoints.Add(new CornerPoint(topCalibrationIndex, averageXPixels, averageDepth));
                currentTouchDepthIndexesForCalibration.Clear();

                // The fourth corner ends marking, resets the overlay and builds the zones.
                if (cornerPoints.Count == 4)
                {
                    calibratingWall = false;
                    depthPixels = new byte[depthPixels.Count()];
                    calculateWallCalibration();
                }

                frameWithoutTouchCount = 0;
                curentTouch.Clear();
            }
        }


        /// <summary>
        /// Sorts the corners by depth into a near pair and a far pair. In the near pair the larger
        /// x becomes bottom1; in the far pair it becomes top2. The near pair sets the first zone's
        /// row and columns and the far pair the last zone's, with the zones in between
        /// interpolated.
        /// </summary>
        private void calculateWallCalibration()
        {
            List<CornerPoint> valuesByY = cornerPoints.OrderBy(o => o.yDepth).ToList();
            CornerPoint top1, bottom1;
            if (valuesByY.ElementAt(0).xPixels > valuesByY.ElementAt(1).xPixels)
            {
                bottom1 = valuesByY.ElementAt(0);
                top1 = valuesByY.ElementAt(1);
            }
            else
            {
                top1 = valuesByY.ElementAt(0);
                bottom1 = valuesByY.ElementAt(1);
            }

            CornerPoint bottom2, top2;
            if (valuesByY.ElementAt(2).xPixels > valuesByY.ElementAt(3).xPixels)
            {
                top2 = valuesByY.ElementAt(2);
                bottom2 = valuesByY.ElementAt(3);
            }
            else
            {
                bottom2 = valuesByY.ElementAt(2);
                top2 = valuesByY.ElementAt(3);
            }

            // Each pair contributes its larger row and, below, its larger depth.
            int topRowIndex = Math.Max(bottom2.row, top2.row);
            int bottomRowIndex = Math.Max(top1.row, bottom1.row);

            int rowsCount = top2.xPixels - bottom2.xPixels;
            int colsCount = bottom1.xPixels - top1.xPixels;


            int leftDepth = Math.Max(bottom2.yDepth, top2.yDepth);
            int rightDepth = Math.Max(top1.yDepth, bottom1.yDepth);

            topRowDepth = leftDepth;
            bottomRowDepth = rightDepth;

            int differenceDepth = leftDepth - rightDepth;
            // Example: leftDepth 2000 and rightDepth 1000 give 1000/120 = 8 zones, and the
            // leftover 40 mm is spread as 5 mm per zone. A depth difference under 120 still
            // makes one zone, widened by the whole difference.
            int zones = Math.Max(differenceDepth / TOUCHZONE_SIZE, 1);
            double zoneDifferences = Convert.ToDouble(differenceDepth % TOUCHZONE_SIZE) / Convert.ToDouble(zones);



            int rowsDif = topRowIndex - bottomRowIndex;
            // Rows step by whole zones, and the remainder is spread in rounded steps. Example:
            // rowsDif 30 and 8 zones give rowIncrease 3 plus round(0.75*(i+1)), so the row offsets
            // run 1, 5, 8 and so on. When rowIncrease is not positive, the remainder is not
            // spread.
            int rowIncrease = rowsDif / zones;

            double rowDifferences = 0;
            if (rowIncrease > 0)
            {
                rowDifferences = Convert.ToDouble(rowsDif % zones) / Convert.ToDouble(zones);
            }

            // The left edge moves from top1 toward bottom2 and the right edge from bottom1 toward
            // top2, each in equal steps per zone.
            int colsDif = bottom2.xPixels - top1.xPixels;
            double colIncrease = Convert.ToDouble(colsDif) / Convert.ToDouble(zones);

            int colsDif2 = bottom1.xPixels - top2.xPixels;
            double colIncrease2 = Convert.ToDouble(colsDif2) / Convert.ToDouble(zones);

            sizeCalibration = Convert.ToInt16(zoneDifferences);
            
            // Creates zones+1 zones. Continuing the 1000 to 2000 mm example, zone i starts at 1000
            // + (i-1)*125 mm: zone 0 at 875, zone 1 at 1000 and zone 8 at 1875.
            for(int i = 0; i <= zones; i++)
            {
                int index = bottomRowIndex + i * rowIncrease + Convert.ToInt16(rowDifferences * (i + 1));
                int from = Convert.ToInt16(rightDepth + (i-1) * (TOUCHZONE_SIZE + zoneDifferences));
                int xLeft = top1.xPixels + Convert.ToInt16(i * colIncrease);
                int xRight = bottom1.xPixels - Convert.ToInt16(i * colIncrease2);
                
                touchZones.Add(new TouchZone(index, from, xLeft, xRight));
            }

            int j = 0;
            foreach(TouchZone touchZone in touchZones)
            {
                Console.WriteLine("TouchZone: " + j + " index: " + touchZone.index + " fromDepth: " + touchZone.fromDepth + " toDepth: " + (touchZone.fromDepth + getTouchZoneSize(touchZone)));
                Console.WriteLine("Left X index: " + touchZone.xLeft + " right X index: " + touchZone.xRight);
                j++;
            }
        }

        /// <summary>
        /// Per-frame entry point. The first call only arms calibration, and while the background is
        /// being collected the input pixels come back unchanged. After that it returns a copy of
        /// the pixels painted with the detection overlay, and in zone mode it also ages touches
        /// and, after startWall, counts users.
        /// </summary>
        public byte[] analyzeDepthFrame(ushort[] depthFrameData, byte[] pixels)
        {
            if(shouldCalibrate == false && calibratedDepthFrameData != null)
            {
                // Fresh copies each frame leave the caller's buffers untouched and give
                // isThereTouchInRow a frame to paint.
                depthPixels = new byte[pixels.Count()]; 
                this.depthFrameData = new ushort[depthFrameData.Count()];
                pixels.CopyTo(depthPixels, 0);
                depthFrameData.CopyTo(this.depthFrameData, 0);
                if(calibratingWall)
                {
                    isThereTouchInRow(ROW_TO_CHECK);
                }
                else
                {
                    int rowsWithTouch = 0;
                    foreach(TouchZone touchZone in touchZones)
                    {
                        // Passes the position in the list, which isThereTouchInRow maps to the
                        // zone's sensor row.
                        rowsWithTouch += isThereTouchInRow(touchZones.IndexOf(touchZone));
                    }

                    List<TouchDetectionTouch> removeTouches = new List<TouchDetectionTouch>();
                    foreach(TouchDetectionTouch touch in globalTouches)
                    {
                        // Every live touch ages once per frame, after the zone scans have reset
                        // any touch they updated to 0, so a touch ends on the eighth consecutive
                        // frame without an update.
                        touch.framesWithoutTouch++;
                        if (touch.framesWithoutTouch > 8)
                        {
                            Events.endTouch(touch.touchId);
                            removeTouches.Add(touch);
                        }
                        // framesWithTouchStable only grows when updates stay within
                        // MIN_DIFF_TO_UPDATE_TOUCH. After 30, longpress fires on every frame that
                        // updates the touch, until the touch moves or ends.
                        if(touch.framesWithTouchStable > 30 && touch.framesWithoutTouch == 1)
                        {
                            Events.longpress(touch.touchId);
                        }
                    }
                    // Removal waits until after the loop because a List cannot be changed while it
                    // is being enumerated.
                    foreach(TouchDetectionTouch touch in removeTouches)
                    {
                        globalTouches.Remove(touch);
                    }

                    // Sampling starts with the first frame that has a live touch and then runs
                    // every frame, even frames with zero touches.
                    if (shouldStartWall && (globalTouches.Count > 0 || numbersOfUsers.Count > 0))
                    {
                        numbersOfUsers.Add(globalTouches.Count);
                        // On the 91st sample, the most frequent count (ties going to the smaller)
                        // is sent to the receiver, which is then started once and released.
                        if(numbersOfUsers.Count > 90)
                        {
                            var mostCount = numbersOfUsers.GroupBy(x => x)
                                .OrderByDescending(x => x.Count())
                                .ThenBy(x => x.Key)
                                .Select(x => (int?)x.Key)
                                .FirstOrDefault();

                            if (mostCount != null)
                            {
                                application.setNumberOfUsers(Convert.ToUInt16(mostCount.Value));
                                application.start();
                                shouldStartWall = false;
                                numbersOfUsers.Clear();
                                application = null;
                            }
                        }
                    }
                }
            }
            else
            {
                // The first frame only arms calibration; the frames after it go to calibrate until
                // it finishes.
                if(shouldCalibrate == false && calibratedDepthFrameData == null)
                {
                    shouldCalibrate = true;
                }
                else
                {
                    calibrate(depthFrameData);
                }
                return pixels;
            }

            return depthPixels;
        }

        /// <summary>
        /// Scans one sensor row for runs of pixels that differ from the background. When not
        /// marking corners, the argument is a zone list index. Returns the number of runs with at
        /// least 4 pixels.
        /// </summary>
        int isThereTouchInRow(int row)
        {
            // In corner mode this limit equals the lowest valid depth, so no foreground pixel is
            // rejected as too near.
            int depthThresholdMax = 500;
            TouchZone touchZone;
            if (calibratingWall == false)
            {
                touchZone = touchZones[row];
                row = touchZone.index;
                // Pixels nearer than OVERLAY_SIZE before the zone's band are painted but not
                // collected.
                depthThresholdMax = touchZone.fromDepth - OVERLAY_SIZE;
             }
             else
             {
                touchZone = new TouchZone();
             }
            bool newTouchHasBegan = false;

            // Byte offset into the overlay: 512 pixels per row and 4 bytes per pixel, advanced in
            // step with the column so that each pixel is painted once.
            int startIndex = row * 512 * 4;

            int numberOfTouches = 0;

            for (int i= 0; i < 512; i++)
            {
                int currentIndex = row * 512 + i;
                ushort currentDepth = depthFrameData[currentIndex];
                ushort valueForCurrentIndex = calibratedDepthFrameData[currentIndex];
                if (isDepthValid(currentDepth) && isDepthValid(valueForCurrentIndex) && Math.Abs(valueForCurrentIndex - currentDepth) > MIN_DIFFERENCE)
                {
                    // Too-near pixels get the same (0, 0, 200, 255) colour as non-touch pixels and
                    // start no run; collected pixels get (0, 200, 0, 255).
                    if(currentDepth < depthThresholdMax)
                    {
                        depthPixels[startIndex++] = 0;
                        depthPixels[startIndex++] = 0;
                        depthPixels[startIndex++] = 200;
                        depthPixels[startIndex++] = 255;
                        continue;
                    }

                    int traveledPixels = 0;
                    int notWorkingPixels = 0;
                    List<ushort> depthValues = new List<ushort>();
                    List<int> indexValues = new List<int>();
                    depthValues.Add(currentDepth);
                    indexValues.Add(currentIndex);

                    depthPixels[startIndex++] = 0;
                    depthPixels[startIndex++] = 200;
                    depthPixels[startIndex++] = 0;
                    depthPixels[startIndex++] = 255;

                    // A run may skip up to 5 failing pixels before it ends, and stops at the end of
                    // the row. Each step writes one overlay pixel, so the overlay stays aligned
                    // with i.
                    while (notWorkingPixels <= 5 && i + traveledPixels < 511)
                    {
                        notWorkingPixels++;
                        traveledPixels++;
                        // A following pixel joins the run only if it is foreground, farther than
                        // the near limit and, in a zone, nearer than the limit plus the zone size.
                        // Example: fromDepth 1000 with size 125 accepts 951..1074 mm.
                        if (i + traveledPixels < 512 &&
                            isDepthValid(depthFrameData[currentIndex + traveledPixels]) &&
                            isDepthValid(calibratedDepthFrameData[currentIndex + traveledPixels]) &&
                            Math.Abs(calibratedDepthFrameData[currentIndex + traveledPixels] - depthFrameData[currentIndex+ traveledPixels]) > MIN_DIFFERENCE &&
                            depthFrameData[currentIndex + traveledPixels] > depthThresholdMax &&
                            (touchZone.index == 0 || depthFrameData[currentIndex + traveledPixels] < depthThresholdMax + getTouchZoneSize(touchZone) && touchZone.index > 0))
                        {
                            depthValues.Add(depthFrameData[currentIndex + traveledPixels]);
                            indexValues.Add(currentIndex + traveledPixels);
                            notWorkingPixels = 0;
                            depthPixels[startIndex++] = 0;
                            depthPixels[startIndex++] = 200;
                            depthPixels[startIndex++] = 0;
                            depthPixels[startIndex++] = 255;
                         }
                        else
                        {
                            depthPixels[startIndex++] = 0;
                            depthPixels[startIndex++] = 0;
                            depthPixels[startIndex++] = 200;
                            depthPixels[startIndex++] = 255;
                        }
                    }
                    // Skips the pixels the run covered, including its trailing failures; with the
                    // loop's own increment, the scan resumes just after them.
                    i += traveledPixels;


                    int averageDepth = 0;
                    foreach(ushort depth in depthValues)
                    {
                        averageDepth += depth;
                    }
                    FrameTouch touch = new FrameTouch();
                    touch.touchIndexes = indexValues;
                    touch.averageDepth = averageDepth / depthValues.Count;
                    touch.row = row;
                    // Runs shorter than 4 pixels are neither stored nor counted.
                    if(touch.touchIndexes.Count < 4)
                    {
                        continue;
                    }
                    if (touchZone.index > 0)
                    {
                        numberOfTouches++;

                        if (touchZone.currentTouches.Count == 0)
                        {
                            newTouchHasBegan = true;
                            TouchZoneTouch zoneTouch = new TouchZoneTouch();
                            zoneTouch.touchFrames.Add(touch);
                            touchZone.currentTouches.Add(zoneTouch);
                        }
                        else
                        {
                            newTouchHasBegan = true;
                            bool touchListed = false;
                            foreach (TouchZoneTouch zoneTouch in touchZone.currentTouches)
                            {
                                // Both runs lie in the same row, so this compares their first
                                // columns; the allowed gap is 10% of the zone width, for example
                                // 30 pixels for a 300-pixel zone.
                                if (Math.Abs(zoneTouch.touchFrames.Last().touchIndexes.First() - touch.touchIndexes.First()) <= 0.1 * touchZone.pixelWidth()) //10 % razlika v indeksu dotika
                                {
                                    zoneTouch.touchFrames.Add(touch);
                                    touchListed = true;
                                    
                                    // The second run turns the candidate into a touch update.
                                    // updateTouch removes the candidate from the list, and the
                                    // break right after stops the enumeration.
                                    if (zoneTouch.touchFrames.Count == 2)
                                    {
                                        updateTouch(zoneTouch, touchZone, false);
                                    }
                                    break;
                                }
                            }
                            if (touchListed == false)
                            {
                                TouchZoneTouch zoneTouch = new TouchZoneTouch();
                                zoneTouch.touchFrames.Add(touch);
                                touchZone.currentTouches.Add(zoneTouch);
                            }
                        }
                    }
                    else
                    {
                        numberOfTouches++;

                        // Both branches add the run and reset the empty-scan counter, so in corner
                        // mode every run from this row and the rows above it collects in
                        // curentTouch.
                        if (curentTouch.Count == 0)
                        {
                            newTouchHasBegan = true;
                            frameWithoutTouchCount = 0;
                            curentTouch.Add(touch);
                        }
                        else
                        {
                            newTouchHasBegan = true;
                            frameWithoutTouchCount = 0;
                            curentTouch.Add(touch);
                        }
                        
                    }

                }
                else
                { 
                    depthPixels[startIndex++] = 0;
                    depthPixels[startIndex++] = 0;
                    depthPixels[startIndex++] = 200;
                    depthPixels[startIndex++] = 255;
                }
            }

            // Ages every candidate once per scan; since nothing resets the count, a candidate
            // lasts for the scan that created it and at most two more.
            touchZone.currentTouches.ForEach(zoneTouch => zoneTouch.framesWithoutTouch++);
            touchZone.currentTouches.RemoveAll(zoneTouch => zoneTouch.framesWithoutTouch > 2);

            

            // Applies when the scanned zone has index 0, as the corner-mode placeholder does.
            if(newTouchHasBegan == false && touchZone.index <= 0)
            {
                frameWithoutTouchCount++;
                // More than 10 empty scans in a row complete the corner, provided at least two
                // runs were collected.
                if(frameWithoutTouchCount > 10 && curentTouch.Count > 1)
                {
                    
                    touchHasFinished(new TouchZone());
                }
            }
            // While marking corners, the scan recurses one row upward until a row has no touch.
            // That empty row's lower neighbour is recorded as the top of the finger; a finger
            // that reaches row 0 has its top there.
            if(calibratingWall && newTouchHasBegan)
            {
                int checkIfOneRowBefore = row > 0 ? isThereTouchInRow(row - 1) : 0;
                if(checkIfOneRowBefore == 0)
                {
                    currentTouchDepthIndexesForCalibration.Add(row);
                }
            }

            return numberOfTouches;
        }

        /// <summary>
        /// Turns a paired candidate into a screen touch from the averaged centre columns and
        /// depths. x is scaled across the zone's columns; y comes from depth, with the near wall
        /// depth at the screen bottom. Example: xLeft 100, width 300 and column 250 on a 1920
        /// screen give x 960; wall depths 1000 and 2000 with an average of 1500 on a 1080 screen
        /// give y 540.
        /// </summary>
        void updateTouch(TouchZoneTouch zoneTouch, TouchZone touchZone, bool beginTouch)
        {
            int numberOfTouches = 0;
            int averageDepth = 0;
            int averageXPixels = 0;

            foreach (FrameTouch frame in zoneTouch.touchFrames)
            {
                numberOfTouches++;
                averageDepth += frame.averageDepth;

                averageXPixels += (frame.touchIndexes.First() + frame.touchIndexes.Last()) / 2 % 512;
            }
            averageDepth = averageDepth / numberOfTouches;
            averageXPixels = averageXPixels / numberOfTouches;

            double xConvert = Convert.ToDouble(averageXPixels - touchZone.xLeft) / Convert.ToDouble(touchZone.pixelWidth()) * screenResolutionX;

            double depthDifference = Convert.ToDouble(averageDepth - bottomRowDepth) / Convert.ToDouble(this.heightDifference());

            double yConvert = screenResolutionY - depthDifference * screenResolutionY;

            int newXPixels = Convert.ToInt16(xConvert);
            int newYPixels = Convert.ToInt16(yConvert);

            // With touches active, the closest one decides what happens. If the new point is far
            // on either axis, another touch begins. If it is close on both axes, the old position
            // is held. Otherwise the touch moves and its stability resets.
            if (Events.isAnyTouchActive())
            {
                uint closestTouch = Events.closestTouchIdToCoordinates(newXPixels, newYPixels);
                Point locationOfTouch = Events.locationOfTouch(closestTouch);
                if (Math.Abs(locationOfTouch.X - xConvert) > screenResolutionX * MIN_DIFF_FOR_SECOND_TOUCH ||
                            Math.Abs(locationOfTouch.Y - yConvert) > screenResolutionY * MIN_DIFF_FOR_SECOND_TOUCH)
                {
                    Console.WriteLine("Touch has begun as a second active touch");
                    uint beganTouchId = Events.beginTouch(newXPixels, newYPixels);
                    globalTouches.Add(new TouchDetectionTouch(newXPixels, newYPixels, beganTouchId));
                }
                else if(Math.Abs(locationOfTouch.X - xConvert) < screenResolutionX * MIN_DIFF_TO_UPDATE_TOUCH && 
                        Math.Abs(locationOfTouch.Y - yConvert) < screenResolutionY * MIN_DIFF_TO_UPDATE_TOUCH)
                {
                    // Re-sends the old location so small changes do not move the touch; each such
                    // update adds 2 to framesWithTouchStable, so 16 of them pass the longpress
                    // limit of 30.
                    Events.updateTouch(Convert.ToInt16(locationOfTouch.X), Convert.ToInt16(locationOfTouch.Y), closestTouch);
                    TouchDetectionTouch returnedTouch = touchForId(closestTouch);
                    returnedTouch.framesWithTouch += 2;
                    returnedTouch.framesWithoutTouch = 0;
                    returnedTouch.framesWithTouchStable += 2;

                }
                else
                {
                    Events.updateTouch(newXPixels, newYPixels, closestTouch);
                    TouchDetectionTouch returnedTouch = touchForId(closestTouch);
                    if(returnedTouch != null)
                    { 
                        returnedTouch.framesWithoutTouch = 0;
                        returnedTouch.framesWithTouch += 2;
                        returnedTouch.framesWithTouchStable = 0;
                    }
                    else {
                        Console.WriteLine("Mistake occured, touch with that touch id in touch detection not found");
                    }


                }
            }
            else
            {
                uint tId = Events.beginTouch(newXPixels, newYPixels);
                globalTouches.Add(new TouchDetectionTouch(newXPixels, newYPixels, tId));
            }
            // The candidate is consumed whatever the outcome, so the next runs in this zone start
            // a new pairing.
            touchZone.currentTouches.Remove(zoneTouch);
        }

        /// <summary>
        /// Depth span of a zone; the last, farthest zone spans 100 more, for example 225 instead of
        /// 125.
        /// </summary>
        int getTouchZoneSize(TouchZone touchZone)
        {
            
            if (touchZone == touchZones.Last())
            {
                return TOUCHZONE_SIZE + sizeCalibration + 100; 
            }
            return TOUCHZONE_SIZE + sizeCalibration;
        }

        /// <summary>
        /// Valid depth lies strictly between 500 and 4500, so 0 and other out-of-range readings
        /// never count as foreground or background.
        /// </summary>
        bool isDepthValid(UInt16 depth)
        {
            return depth > 500 && depth < 4500;
        }

        /// <summary>
        /// Never negative, because the far depth is the larger depth of the two deepest corners.
        /// </summary>
        int heightDifference()
        {
            return topRowDepth - bottomRowDepth;
        }

        /// <summary>
        /// Linear search; returns null when no live touch has the id.
        /// </summary>
        TouchDetectionTouch touchForId(uint touchId)
        {
            TouchDetectionTouch returnTouch = null;
            foreach (TouchDetectionTouch touch in globalTouches)
            {
                if(touch.touchId == touchId)
                {
                    returnTouch = touch;
                    break;
                }
            }
            return returnTouch;
        }

        /// <summary>
        /// Returns the background array itself, or null before calibration starts.
        /// </summary>
        public UInt16[] getCalibratedFrameData()
        {
            return calibratedDepthFrameData;
        }

    }

}
