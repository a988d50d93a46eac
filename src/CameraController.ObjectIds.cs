/*
 * Loads the object-ID catalogue from a line-based text stream into ObjectIdMap and the object
 * browser tree. It can also copy each accepted line to a cache file, and it then attaches fixed
 * description and link entries to certain named entries. The file-path, Resources and ApexFormat
 * loaders all funnel into the Stream overload. The file also supplies cursor-style walkers over
 * walls (top storey down), rooms (bottom storey up) and building objects; each is called
 * repeatedly with its own previous result until it returns null, and bulk operations are built on
 * them. PostSceneLoad and OnAddFloorRefresh run the fixed sequence that rebuilds geometry and
 * resets UI state after a scene load or a floor addition.
 */
using System.IO;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;

public partial class CameraController : MonoBehaviour, IMoveArrowPressed {

    /// <summary>
    /// Each non-blank line holds an integer, a name string, then space-separated keywords and
    /// key=value parameters, all parsed with the Utils cursor helpers. Returns false for a null
    /// stream or when a name starts with '&lt;'. Otherwise it returns true, even if no line
    /// produced an entry. The reader is in a using block, so the passed stream is closed when the
    /// method returns.
    /// </summary>
    public bool LoadObjectIds(Stream stream, string objectIdsUrl=null, string cachePath=null) {

        if (stream == null) {
            return false;  //Failed
        }

        // Becomes true at the first line whose ObjectIdMap.Add returns an entry, which gates the
        // one-time reset and the cache creation. After the loop it is reused to decide whether
        // poController is reinitialised.
        bool first = false;

        // Holds the browser root that was in place before the reset, so it can be compared with
        // the rebuilt tree and then cleared.
        ObjectBrowserNode oldRoot = null;

        using (StreamReader reader = new StreamReader(stream)) {
            // Stays null until the first accepted entry, and stays null for the whole load when
            // cachePath is null or cannot be opened.
            StreamWriter cache = null;

            string line;
            while ((line=reader.ReadLine()) != null) {
                // Character cursor into the current line; every Utils read and skip call advances
                // it.
                int i = 0;

                //Smart flags, default to false
                bool usePrefabHeight = false, ignoreMouldings = false;

                //Defaults
                PlaceOn placeOn = PlaceOn.Floor;

                // Null means the parameter was absent or empty; an empty value never produces an
                // empty array.
                string[] categories=null;
                string[] canSitOn=null;

                int snapSides = 1;

                ScaleType scaleType = ScaleType.Free;

                ObjectGeomType geomType = ObjectGeomType.Normal;
                ColumnFlags columnFlags = ColumnFlags.Round;
                // Extra column bits that are OR-ed with columnFlags when the entry is filled in.
                // Only the columnAuto keyword changes it.
                ColumnFlags columnFlags2=ColumnFlags.Undefined;
                StairType stairType = StairType.Normal;

                VariantInfo[] variants=null;

                // Bounds takes a size, so the default is a 1x1x1 box at the origin with extents
                // (0.5, 0.5, 0.5) unless centre= or extents= replace them.
                Bounds bounds = new Bounds(Vector3.zero, new Vector3(1f, 1f, 1f));

                // Variant 0 unless a v<number> token appears; the fixed data added after the loop
                // targets variant 0 only.
                int variant = 0;

                i=Utils.SkipSpace(line, i);

                // Blank or whitespace-only lines are skipped before any value is read.
                if (i >= line.Length) {
                    continue;
                }

                // The leading integer is passed unchanged to ObjectIdMap.Add as its first
                // argument.
                int builtInOn = Utils.ReadInt(line, ref i);

                i=Utils.SkipSpace(line, i);

                string holeName = Utils.ReadString(line, ref i);

                // A line with no name is skipped silently and adds nothing.
                if (string.IsNullOrEmpty(holeName)) {
                    continue;
                }

                // A name starting with '<' means the stream holds markup rather than the
                // catalogue, so the whole load stops and returns false. An open cache writer is
                // disposed first.
                if (holeName[0] == '<') {
                    //
                    //HTML Error - probably from 404 for a file not found
                    //
                    Utils.LogError("Failed to load Objects.ids file");
                    if (objectIdsUrl != null) {
                        Utils.LogError(objectIdsUrl);
                    }
                    Utils.LogError(holeName);
                    if (cache!=null) {
                        cache.Dispose();
                    }
                    return false;
                }

                i = Utils.SkipSpace(line, i);

                // Each branch advances i past its keyword and value. A later keyword overrides an
                // earlier one of the same kind; for example, "fixed aspectFlat" ends with
                // ScaleType.AspectFlat, and "bench beam" ends with ObjectGeomType.Beam.
                while (i < line.Length) {
                    int j;
                    if ((j=Utils.SkipExpected(line, i, "centre=")) >= 0) {
                        i = Utils.SkipSpace(line, j);
                        bounds.center = Utils.ReadVector3(line, ref i);
                    } else if ((j=Utils.SkipExpected(line, i, "extents=")) >= 0) {
                        i = Utils.SkipSpace(line, j);
                        bounds.extents = Utils.ReadVector3(line, ref i);
                    } else if ((j=Utils.SkipExpected(line, i, "usePrefabHeight")) >= 0) {
                        i = Utils.SkipSpace(line, j);
                        usePrefabHeight = true;
                    } else if ((j=Utils.SkipExpected(line, i, "place=")) >= 0) {
                        i = Utils.SkipSpace(line, j);
                        // The integer is cast straight to PlaceOn, so the file must use the enum's
                        // numeric values.
                        placeOn = (PlaceOn) Utils.ReadInt(line, ref i);
                    } else if ((j=Utils.SkipExpected(line, i, "categories=")) >= 0) {
                        i = Utils.SkipSpace(line, j);
                        string s = Utils.ReadString(line, ref i);
                        if (!string.IsNullOrEmpty(s)) {
                            // Split on commas with no trimming, so "a,b" gives ["a","b"] and
                            // "a,,b" gives three items, one of them empty.
                            categories = s.Split(new char[] {','});
                        }
                    } else if ((j=Utils.SkipExpected(line, i, "canSitOn=")) >= 0) {
                        i = Utils.SkipSpace(line, j);
                        string s = Utils.ReadString(line, ref i);
                        if (! string.IsNullOrEmpty(s)) {
                            canSitOn = s.Split(new char[] {','});
                        }
                    } else if ((j=Utils.SkipExpected(line, i, "snap=")) >= 0) {
                        i = Utils.SkipSpace(line, j);
                        snapSides = Utils.ReadInt(line, ref i);
                    } else if ((j=Utils.SkipExpected(line, i, "ignoreMouldings")) >= 0) {
                        i = Utils.SkipSpace(line, j);
                        ignoreMouldings = true;
                    } else if ((j=Utils.SkipExpected(line, i, "fixed")) >= 0) {
                        i = Utils.SkipSpace(line, j);
                        scaleType = ScaleType.Fixed;
                    } else if ((j=Utils.SkipExpected(line, i, "aspectOverall")) >= 0) {
                        i = Utils.SkipSpace(line, j);
                        scaleType = ScaleType.AspectOverall;
                    } else if ((j=Utils.SkipExpected(line, i, "aspectFlat")) >= 0) {
                        i = Utils.SkipSpace(line, j);
                        scaleType = ScaleType.AspectFlat;
                    } else if ((j=Utils.SkipExpected(line, i, "bench")) >= 0) {
                        i = Utils.SkipSpace(line, j);
                        geomType = ObjectGeomType.KitchenBench;
                    } else if ((j=Utils.SkipExpected(line, i, "columnAuto")) >= 0) {
                        i = Utils.SkipSpace(line, j);
                        geomType = ObjectGeomType.ColumnAuto;
                        // columnAuto sets both AutoArrangeX and AutoArrangeY on top of whatever
                        // shape flag columnFlags ends up holding.
                        columnFlags2 = (ColumnFlags) Utils.SetBits((int)columnFlags2, (int)(ColumnFlags.AutoArrangeX|ColumnFlags.AutoArrangeY));
                    } else if ((j=Utils.SkipExpected(line, i, "columnAsset")) >= 0) {
                        i = Utils.SkipSpace(line, j);
                        geomType = ObjectGeomType.ColumnAsset;
                    } else if ((j=Utils.SkipExpected(line, i, "square")) >= 0) {
                        i = Utils.SkipSpace(line, j);
                        // square changes only the shape flag from Round to Rectangular; it does
                        // not change geomType.
                        columnFlags = ColumnFlags.Rectangular;
                    } else if ((j=Utils.SkipExpected(line, i, "beam")) >= 0) {
                        i = Utils.SkipSpace(line, j);
                        geomType = ObjectGeomType.Beam;
                    } else if ((j=Utils.SkipExpected(line, i, "stairs=")) >= 0) {
                        i = Utils.SkipSpace(line, j);
                        geomType = ObjectGeomType.Stairs;
                        string name = Utils.ReadString(line, ref i);
                        // The name is compared with the enum member names. An unrecognised name
                        // leaves stairType at Normal while geomType is still Stairs.
                        if (name == StairType.Curved+"") {
                            stairType = StairType.Curved;
                        } else if (name == StairType.Spiral+"") {
                            stairType = StairType.Spiral;
                        } else if (name == StairType.Winder+"") {
                            stairType = StairType.Winder;
                        } else if (name == StairType.SquareWinder+"") {
                            stairType = StairType.SquareWinder;
                        } else if (name == StairType.Landing+"") {
                            stairType = StairType.Landing;
                        }
                    } else if ((j=Utils.SkipExpected(line, i, "stairs")) >= 0) {
                        i = Utils.SkipSpace(line, j);
                        geomType = ObjectGeomType.Stairs;
                    } else if ((j=Utils.SkipExpected(line, i, "variants=")) >= 0) {
                        i = Utils.SkipSpace(line, j);
                        // Each comma-separated item becomes one VariantInfo whose colour is parsed
                        // as an HTML colour string; for example, "red,#00FF00" gives two variants.
                        string[] colours = Utils.ReadString(line, ref i).Split(new char[] {','});
                        variants = new VariantInfo[colours.Length];
                        for (int k=0; k < colours.Length; k++) {
                            variants[k] = new VariantInfo();
                            ColorUtility.TryParseHtmlString(colours[k], out variants[k].colour);
                        }
                    } else if (line[i] == 'v' && i+1 < line.Length && char.IsDigit(line[i+1])) {
                        i++;
                        variant = Utils.ReadInt(line, ref i);
                    } else {
                        // An unknown parameter is logged and skipped up to the next space, and
                        // parsing continues with the rest of the line.
                        Utils.LogError("Loading object IDs: Unrecognised parameter "+line.Substring(i));
                        i = Utils.SkipToSpace(line, i);
                    }
                    i = Utils.SkipSpace(line, i);
                }

                // Replaces the browser root and empties ObjectIdMap before the first entry is
                // added. The reset repeats on each line until an Add returns an entry.
                if (! first) {
                    //First time, clear lists
                    oldRoot = ObjectBrowserNode.root;
                    ObjectBrowserNode.root = new ObjectBrowserNode(null);
                    ObjectIdMap.Clear();
                }
                // When Add returns null, the line's parameters are discarded and the line is not
                // written to the cache.
                SharedObjectInfo objInfo = ObjectIdMap.Add(builtInOn, holeName, variant);

                if (objInfo != null) {
                    objInfo.centre = bounds.center;
                    objInfo.extents = bounds.extents;
                    objInfo.usePrefabHeight = usePrefabHeight;
                    objInfo.placement = placeOn;
                    objInfo.categories = categories;
                    objInfo.canSitOn = canSitOn;
                    objInfo.snapSides = snapSides;
                    objInfo.ignoreMouldings = ignoreMouldings;
                    objInfo.scaleType = scaleType;
                    objInfo.geomType = geomType;
                    // The final flags combine the column bits with the shape; for example,
                    // "columnAuto square" yields AutoArrangeX|AutoArrangeY together with
                    // Rectangular.
                    objInfo.columnFlags = columnFlags2 | columnFlags;
                    objInfo.stairType = stairType;
                    objInfo.variants = variants;

                    // The cache is opened lazily at the first accepted entry, so a stream with no
                    // accepted lines never creates or overwrites the cache file.
                    if (! first) {
                        first = true;
                        if (cachePath != null) {
                            try {
                                cache = new StreamWriter(cachePath);
                            } catch (System.Exception) {
                                Utils.LogError("LoadObjectIds: couldn't export "+cachePath);
                                cache = null;
                            }
                        }
                    }
                    if (cache != null) {
                        // The original line is written verbatim, including any unrecognised
                        // parameters, so the cache reproduces the accepted input line for line.
                        cache.WriteLine(line);
                    }
                }
            }
            if (cache != null) {
                cache.Dispose();
            }
        }

        // oldRoot is set only if the reset ran. If the rebuilt tree compares equal to it,
        // poController is not reinitialised, and the old tree is cleared in either case.
        if (oldRoot != null) {
            if (ObjectBrowserNode.root.Equals(oldRoot)) {
                first = false;
            }
            oldRoot.Clear();
        }

        // Reinitialises poController on the new canvas only when at least one entry was added and
        // the browser tree changed.
        if (first) {
            poController.Intialize(self.newCanvas.transform);
        }

        // Fixed auxiliary data for specific catalogue names, looked up at variant 0 only. Names
        // absent from ObjectIdMap are skipped. This block runs on every call, including when the
        // stream produced no entries.
        SharedObjectInfo sbed = ObjectIdMap.Find("Single Bed", 0);
        if (sbed != null) {
            sbed.AddData("Description", AuxData.Type.MultiText, "Single bed. Lonely.");
            sbed.AddData("Website", AuxData.Type.AttachedUrl, "http://www.ikea.com/us/en/catalog/products/S69131273/");
            sbed.AddData("Photo", AuxData.Type.AttachedUrl, "http://www.ikea.com/us/en/images/products/malm-bed-frame-high__0415607_PE578085_S4.JPG");
            sbed.AddData("Instructions", AuxData.Type.AttachedUrl, "http://www.ikea.com/us/en/assembly_instructions/malm-bed-frame-high__AA-837114-5_pub.pdf");
        }

        SharedObjectInfo dbed = ObjectIdMap.Find("Double Bed 1", 0);
        if (dbed != null) {
            dbed.AddData("Description", AuxData.Type.MultiText, "Those sleepy things.");
            dbed.AddData("Website", AuxData.Type.AttachedUrl, "http://www.ikea.com/us/en/catalog/products/S89131267/");
            dbed.AddData("Photo", AuxData.Type.AttachedUrl, "http://www.ikea.com/us/en/images/products/malm-bed-frame-high__0416873_PE578092_S4.JPG");
            dbed.AddData("Instructions", AuxData.Type.AttachedUrl, "http://www.ikea.com/us/en/assembly_instructions/malm-bed-frame-high__AA-740446-6_pub.pdf");
        }
        // dbed is reused for the second double-bed entry, which receives the same four values as
        // the first.
        dbed = ObjectIdMap.Find("Double Bed 2", 0);
        if (dbed != null) {
            dbed.AddData("Description", AuxData.Type.MultiText, "Those sleepy things.");
            dbed.AddData("Website", AuxData.Type.AttachedUrl, "http://www.ikea.com/us/en/catalog/products/S89131267/");
            dbed.AddData("Photo", AuxData.Type.AttachedUrl, "http://www.ikea.com/us/en/images/products/malm-bed-frame-high__0416873_PE578092_S4.JPG");
            dbed.AddData("Instructions", AuxData.Type.AttachedUrl, "http://www.ikea.com/us/en/assembly_instructions/malm-bed-frame-high__AA-740446-6_pub.pdf");
        }

        SharedObjectInfo kbed = ObjectIdMap.Find("King Bed", 0);
        if (kbed != null) {
            kbed.AddData("Description", AuxData.Type.MultiText, "Those sleepy things.");
            kbed.AddData("Website", AuxData.Type.AttachedUrl, "http://www.ikea.com/us/en/catalog/products/S89131267/");
            kbed.AddData("Photo", AuxData.Type.AttachedUrl, "http://www.ikea.com/us/en/images/products/malm-bed-frame-high__0416873_PE578092_S4.JPG");
            kbed.AddData("Instructions", AuxData.Type.AttachedUrl, "http://www.ikea.com/us/en/assembly_instructions/malm-bed-frame-high__AA-740446-6_pub.pdf");
        }

        SharedObjectInfo qbed = ObjectIdMap.Find("Queen Bed", 0);
        if (qbed != null) {
            qbed.AddData("Description", AuxData.Type.MultiText, "Those sleepy things.");
            qbed.AddData("Website", AuxData.Type.AttachedUrl, "http://www.ikea.com/us/en/catalog/products/S89131267/");
            qbed.AddData("Photo", AuxData.Type.AttachedUrl, "http://www.ikea.com/us/en/images/products/malm-bed-frame-high__0416873_PE578092_S4.JPG");
            qbed.AddData("Instructions", AuxData.Type.AttachedUrl, "http://www.ikea.com/us/en/assembly_instructions/malm-bed-frame-high__AA-740446-6_pub.pdf");
        }

        SharedObjectInfo chair = ObjectIdMap.Find("Chair", 0);
        if (chair != null) {
            chair.AddData("Description", AuxData.Type.MultiText, "A chair. Sit on it.");
            chair.AddData("Website", AuxData.Type.AttachedUrl, "http://www.ikea.com/us/en/catalog/products/90116850/");
            chair.AddData("Photo", AuxData.Type.AttachedUrl, "http://www.ikea.com/us/en/images/products/borje-chair-white__73963_PE190725_S4.JPG");
            chair.AddData("Instructions", AuxData.Type.AttachedUrl, "http://www.ikea.com/us/en/assembly_instructions/borje-chair__AA-248633-5_pub.pdf");
        }

        SharedObjectInfo ochair = ObjectIdMap.Find("Office Chair", 0);
        if (ochair != null) {
            ochair.AddData("Description", AuxData.Type.MultiText, "A chair. Sit on it.");
            ochair.AddData("Website", AuxData.Type.AttachedUrl, "http://www.ikea.com/us/en/catalog/products/50332238/");
            ochair.AddData("Photo", AuxData.Type.AttachedUrl, "http://www.ikea.com/us/en/images/products/renberget-swivel-chair-black__0427836_PE583126_S4.JPG");
            ochair.AddData("Instructions", AuxData.Type.AttachedUrl, "http://www.ikea.com/us/en/assembly_instructions/borje-chair__AA-248633-5_pub.pdf");
        }

        SharedObjectInfo ochair2 = ObjectIdMap.Find("Office Chair 2", 0);
        if (ochair2 != null) {
            ochair2.AddData("Description", AuxData.Type.MultiText, "A chair. Sit on it.");
            ochair2.AddData("Website", AuxData.Type.AttachedUrl, "http://www.ikea.com/us/en/catalog/products/50332238/");
            ochair2.AddData("Photo", AuxData.Type.AttachedUrl, "http://www.ikea.com/us/en/images/products/renberget-swivel-chair-black__0427836_PE583126_S4.JPG");
            ochair2.AddData("Instructions", AuxData.Type.AttachedUrl, "http://www.ikea.com/us/en/assembly_instructions/borje-chair__AA-248633-5_pub.pdf");
        }

        SharedObjectInfo sofa = ObjectIdMap.Find("Sofa", 0);
        if (sofa != null) {
            sofa.AddData("Description", AuxData.Type.MultiText, "Sofa.  Sit.  Comfy.");
            sofa.AddData("Website", AuxData.Type.AttachedUrl, "http://www.ikea.com/us/en/catalog/products/50332238/");
            sofa.AddData("Photo", AuxData.Type.AttachedUrl, "http://www.ikea.com/us/en/images/products/friheten-sleeper-sectional-seat-black__0455800_PE603749_S4.JPG");
            sofa.AddData("Instructions", AuxData.Type.AttachedUrl, "http://www.ikea.com/us/en/assembly_instructions/friheten-sleeper-sectional-seat__AA-702253-6_pub.pdf");
        }

        SharedObjectInfo sofa1 = ObjectIdMap.Find("Sofa 1", 0);
        if (sofa1 != null) {
            sofa1.AddData("Description", AuxData.Type.MultiText, "Sofa.  Sit.  Comfy.");
            sofa1.AddData("Website", AuxData.Type.AttachedUrl, "http://www.ikea.com/us/en/catalog/products/30214410/");
            sofa1.AddData("Photo", AuxData.Type.AttachedUrl, "http://www.ikea.com/us/en/images/products/mellby-chair-black__0141999_PE301926_S4.JPG");
            sofa1.AddData("Instructions", AuxData.Type.AttachedUrl, "http://www.ikea.com/us/en/assembly_instructions/mellby-chair__AA-506551-1_pub.PDF");
        }

        SharedObjectInfo as1 = ObjectIdMap.Find("Armchair 1", 0);
        if (as1 != null) {
            as1.AddData("Description", AuxData.Type.MultiText, "Armchair.  Sit.  Comfy.");
            as1.AddData("Website", AuxData.Type.AttachedUrl, "http://www.ikea.com/us/en/catalog/products/30214410/");
            as1.AddData("Photo", AuxData.Type.AttachedUrl, "http://www.ikea.com/us/en/images/products/mellby-chair-black__0141999_PE301926_S4.JPG");
            as1.AddData("Instructions", AuxData.Type.AttachedUrl, "http://www.ikea.com/us/en/assembly_instructions/mellby-chair__AA-506551-1_pub.PDF");
        }

        SharedObjectInfo as2 = ObjectIdMap.Find("Armchair 2", 0);
        if (as2 != null) {
            as2.AddData("Description", AuxData.Type.MultiText, "Armchair.  Sit.  Comfy.");
            as2.AddData("Website", AuxData.Type.AttachedUrl, "http://www.ikea.com/us/en/catalog/products/30214410/");
            as2.AddData("Photo", AuxData.Type.AttachedUrl, "http://www.ikea.com/us/en/images/products/mellby-chair-black__0141999_PE301926_S4.JPG");
            as2.AddData("Instructions", AuxData.Type.AttachedUrl, "http://www.ikea.com/us/en/assembly_instructions/mellby-chair__AA-506551-1_pub.PDF");
        }

        // The "Sofa 2", "Sofa 3" and "Sofa 4" entries get a description, website and photo but no
        // instructions entry.
        SharedObjectInfo sofa2 = ObjectIdMap.Find("Sofa 2", 0);
        if (sofa2 != null) {
            sofa2.AddData("Description", AuxData.Type.MultiText, "Sofa.  Sit.  Comfy.");
            sofa2.AddData("Website", AuxData.Type.AttachedUrl, "http://www.ikea.com/us/en/catalog/products/S39132702/");
            sofa2.AddData("Photo", AuxData.Type.AttachedUrl, "http://www.ikea.com/us/en/images/products/karlstad-sofa-gray__0404895_PE577343_S4.JPG");
        }

        SharedObjectInfo sofa3 = ObjectIdMap.Find("Sofa 3", 0);
        if (sofa3 != null) {
            sofa3.AddData("Description", AuxData.Type.MultiText, "Sofa.  Sit.  Comfy.");
            sofa3.AddData("Website", AuxData.Type.AttachedUrl, "http://www.ikea.com/us/en/catalog/products/S39132702/");
            sofa3.AddData("Photo", AuxData.Type.AttachedUrl, "http://www.ikea.com/us/en/images/products/karlstad-sofa-gray__0404895_PE577343_S4.JPG");
        }

        SharedObjectInfo sofa4 = ObjectIdMap.Find("Sofa 4", 0);
        if (sofa4 != null) {
            sofa4.AddData("Description", AuxData.Type.MultiText, "Sofa.  Sit.  Comfy.");
            sofa4.AddData("Website", AuxData.Type.AttachedUrl, "http://www.ikea.com/us/en/catalog/products/S39132702/");
            sofa4.AddData("Photo", AuxData.Type.AttachedUrl, "http://www.ikea.com/us/en/images/products/karlstad-sofa-gray__0404895_PE577343_S4.JPG");
        }

        SharedObjectInfo ct1 = ObjectIdMap.Find("Coffee Table 1", 0);
        if (ct1 != null) {
            ct1.AddData("Description", AuxData.Type.MultiText, "Coffee Table.");
            ct1.AddData("Website", AuxData.Type.AttachedUrl, "http://www.ikea.com/us/en/catalog/products/40104294/#/10104295");
            ct1.AddData("Photo", AuxData.Type.AttachedUrl, "http://www.ikea.com/us/en/images/products/lack-coffee-table__57539_PE163121_S4.JPG");
            ct1.AddData("Instructions", AuxData.Type.AttachedUrl, "http://www.ikea.com/us/en/assembly_instructions/lack-coffee-table__AA-472482-2_pub.PDF");
        }

        SharedObjectInfo ct2 = ObjectIdMap.Find("Coffee Table 2", 0);
        if (ct2 != null) {
            ct2.AddData("Description", AuxData.Type.MultiText, "Coffee Table.");
            ct2.AddData("Website", AuxData.Type.AttachedUrl, "http://www.ikea.com/us/en/catalog/products/40104294/#/10104295");
            ct2.AddData("Photo", AuxData.Type.AttachedUrl, "http://www.ikea.com/us/en/images/products/lack-coffee-table__57539_PE163121_S4.JPG");
            ct2.AddData("Instructions", AuxData.Type.AttachedUrl, "http://www.ikea.com/us/en/assembly_instructions/lack-coffee-table__AA-472482-2_pub.PDF");
        }

        SharedObjectInfo table1 = ObjectIdMap.Find("Table 1", 0);
        if (table1 != null) {
            table1.AddData("Description", AuxData.Type.MultiText, "Table.");
            table1.AddData("Website", AuxData.Type.AttachedUrl, "http://www.ikea.com/us/en/catalog/products/30116264/");
            table1.AddData("Photo", AuxData.Type.AttachedUrl, "http://www.ikea.com/us/en/images/products/bjursta-extendable-table-black__67535_PE181365_S4.JPG");
            table1.AddData("Instructions", AuxData.Type.AttachedUrl, "http://www.ikea.com/us/en/assembly_instructions/bjursta-extendable-table__AA-228245-11_pub.pdf");
        }

        SharedObjectInfo table2 = ObjectIdMap.Find("Table 2", 0);
        if (table2 != null) {
            table2.AddData("Description", AuxData.Type.MultiText, "Table.");
            table2.AddData("Website", AuxData.Type.AttachedUrl, "http://www.ikea.com/us/en/catalog/products/30116264/");
            table2.AddData("Photo", AuxData.Type.AttachedUrl, "http://www.ikea.com/us/en/images/products/bjursta-extendable-table-black__67535_PE181365_S4.JPG");
            table2.AddData("Instructions", AuxData.Type.AttachedUrl, "http://www.ikea.com/us/en/assembly_instructions/bjursta-extendable-table__AA-228245-11_pub.pdf");
        }

        SharedObjectInfo cod = ObjectIdMap.Find("Chest of Drawers", 0);
        if (cod != null) {
            cod.AddData("Description", AuxData.Type.MultiText, "Chest of drawers.");
            cod.AddData("Website", AuxData.Type.AttachedUrl, "http://www.ikea.com/us/en/catalog/products/70360409/");
            cod.AddData("Photo", AuxData.Type.AttachedUrl, "http://www.ikea.com/us/en/images/products/brusali-drawer-dresser-brown__0179543_PE331786_S4.JPG");
            cod.AddData("Instructions", AuxData.Type.AttachedUrl, "http://www.ikea.com/us/en/assembly_instructions/brusali-drawer-dresser__AA-1927777-3_pub.pdf");
        }

        SharedObjectInfo cd = ObjectIdMap.Find("Cupboard", 0);
        if (cd != null) {
            cd.AddData("Description", AuxData.Type.MultiText, "Cupboard.");
            cd.AddData("Website", AuxData.Type.AttachedUrl, "http://www.ikea.com/us/en/catalog/products/10308773/");
            cd.AddData("Photo", AuxData.Type.AttachedUrl, "http://www.ikea.com/us/en/images/products/trysil-wardrobe-w-sliding-doors-drawers-brown__0452603_PE601522_S4.JPG");
            cd.AddData("Instructions", AuxData.Type.AttachedUrl, "http://www.ikea.com/us/en/assembly_instructions/trysil-wardrobe-w-sliding-doors-drawers__AA-1844517-5_pub.pdf");
        }

        SharedObjectInfo wardrobe1 = ObjectIdMap.Find("Wardrobe 1", 0);
        if (wardrobe1 != null) {
            wardrobe1.AddData("Description", AuxData.Type.MultiText, "Wardrobe.");
            wardrobe1.AddData("Website", AuxData.Type.AttachedUrl, "http://www.ikea.com/us/en/catalog/products/10269700/");
            wardrobe1.AddData("Photo", AuxData.Type.AttachedUrl, "http://www.ikea.com/us/en/images/products/sundvik-wardrobe-brown__0243460_PE382715_S4.JPG");
            wardrobe1.AddData("Instructions", AuxData.Type.AttachedUrl, "http://www.ikea.com/us/en/assembly_instructions/sundvik-wardrobe__AA-967758-7_pub.pdf");
        }

        // "Wardrobe 2" receives only a description and a website entry.
        SharedObjectInfo wardrobe2 = ObjectIdMap.Find("Wardrobe 2", 0);
        if (wardrobe2 != null) {
            wardrobe2.AddData("Description", AuxData.Type.MultiText, "Wardrobe.");
            wardrobe2.AddData("Website", AuxData.Type.AttachedUrl, "http://www.ikea.com/us/en/catalog/products/S19032685/");
        }

        return true;
    }

    /// <summary>
    /// The path is passed as objectIdsUrl, so it is what gets logged on a markup error; no cache is
    /// written. File.OpenRead throws if the file cannot be opened, rather than returning false.
    /// </summary>
    public bool LoadObjectIds(string filePath) {
        FileStream stream = File.OpenRead(filePath);
        return LoadObjectIds(stream, filePath);
    }

    public bool LoadObjectIdsFromResource(string resourcePath) {
        TextAsset textAsset = Resources.Load(resourcePath) as TextAsset;
        // The asset text is re-encoded as ASCII, so any non-ASCII character reaches the parser as
        // '?'. A missing resource leaves textAsset null, and the .text access then throws.
        MemoryStream stream = new MemoryStream(System.Text.Encoding.ASCII.GetBytes(textAsset.text));
        return LoadObjectIds(stream, resourcePath);
    }

    /// <summary>
    /// Returns false for a null io without setting the completion flag.
    /// </summary>
    public bool FinishLoadingObjectIds(ApexFormat io) {
        if (io == null) {
            return false;
        }

        // The flag is set before parsing, so it is true even when the load then fails.
        isFinishLoadinObjectIDs = true;

        // Uses ObjectIdMap.objectIdCacheFile as the cache path, so a successful load rewrites the
        // cache file with the accepted lines.
        return LoadObjectIds(io.stream, io.url, ObjectIdMap.objectIdCacheFile);
    }

    /// <summary>
    /// Cursor walk over every wall. Pass null to get the first wall of the highest storey that has
    /// walls, then pass each result back to follow the nextWall chain. At the end of a chain it
    /// moves to storey.nextBelow, and it returns null after the lowest storey.
    /// </summary>
    public Wall ForEachWall(Wall wall) {
        Storey storey = null;

        if (wall == null) {
            storey = Storey.highest;
        } else {
            Wall oldWall = wall;

            wall = wall.nextWall;
            if (wall != null) {
                return wall;
            }

            // Relies on every wall handed back having a non-null storey.
            storey = oldWall.storey.nextBelow;
        }

        // Storeys with no walls are skipped, so an empty storey never ends the walk early.
        while (storey != null) {
            if (storey.firstWall != null) {
                return storey.firstWall;
            }

            storey = storey.nextBelow;
        }

        return null;
    }

    /// <summary>
    /// Cursor walk over rooms from the lowest storey upward. Callers must pass the same
    /// includeExteriorBoundaries value on every call of one walk. With true it follows the raw
    /// firstRoom/nextRoom chain; with false, each step goes through Storey.ForEachInteriorRoom.
    /// </summary>
    public ArchRoom ForEachRoom(ArchRoom room = null, bool includeExteriorBoundaries = false) {
        Storey storey = null;

        if (room == null) {
            storey = Storey.lowest;
        } else {
            storey = room.storey;
            if (includeExteriorBoundaries) {
                room = room.nextRoom;
            } else {
                room = storey.ForEachInteriorRoom(room);
            }

            if (room != null) {
                return room;
            }

            // Once a storey's rooms are exhausted, the walk moves one storey up and keeps
            // searching there.
            if (storey != null) {
                storey = storey.nextAbove;
            }
        }

        // Storeys with no qualifying room are skipped until one yields a room or the top is
        // passed.
        while (storey != null) {
            if (includeExteriorBoundaries) {
                room = storey.firstRoom;
            } else {
                room = storey.ForEachInteriorRoom(null);
            }

            if (room != null) {
                return room;
            }

            storey = storey.nextAbove;
        }

        return null;
    }

    /// <summary>
    /// Cursor walk over ObjectInfo components under the building transform in the order given by
    /// Utils.NextInTree. Null starts from the building transform itself, and the walk resumes from
    /// the returned object's transform on the next call.
    /// </summary>
    public ObjectInfo ForEachObject(ObjectInfo objInfo) {
        Transform buildingTransform = building.transform;
        Transform t;
        bool isInBuilding = true;

        if (objInfo == null) {
            t = buildingTransform;
        } else {
            t = objInfo.transform;
        }

        // The third argument to NextInTree is true at the start of every call. After that it takes
        // the CanParentObjects result of the last visited transform that had no ObjectInfo.
        while ((t = Utils.NextInTree(t, buildingTransform, isInBuilding)) != null) {
            objInfo = t.GetComponent<ObjectInfo>();
            if (objInfo != null) {
                return objInfo;
            }

            isInBuilding = CanParentObjects(t.gameObject);
        }

        return null;
    }

    /// <summary>
    /// Calls RemoveHoles on each ObjectInfo found by the ForEachObject walk.
    /// </summary>
    public void RemoveAllHoles() {
        ObjectInfo objInfo = null;

        while ((objInfo=ForEachObject(objInfo)) != null) {
            objInfo.RemoveHoles();
        }
    }

    /// <summary>
    /// Calls UpdateHoles on each ObjectInfo found by the ForEachObject walk.
    /// </summary>
    public void UpdateAllHoles() {
        ObjectInfo objInfo = null;

        while ((objInfo=ForEachObject(objInfo)) != null) {
            objInfo.UpdateHoles();
        }
    }

    /// <summary>
    /// Gives every opening that lacks an EmptyOpening one, visiting walls top storey first.
    /// Openings that already have one are left unchanged.
    /// </summary>
    public void CreateEmptyOpenings() {
        Wall wall = null;

        while ((wall=ForEachWall(wall)) != null) {
            for (int i=0; i < wall.openings.Count; i++) {
                Opening opening = wall.openings[i];
                if (opening.emptyOpening == null) {
                    OpeningHandler.CreateEmptyOpening(opening, false);
                }
            }
        }
    }

    /// <summary>
    /// Returns the existing EmptyOpening objects in walk order: storeys from the top, walls in
    /// chain order, then openings by index. The list is empty if none exist.
    /// </summary>
    public System.Collections.Generic.List<EmptyOpening> GetAllEmptyOpenings() {
        System.Collections.Generic.List<EmptyOpening> empties = new System.Collections.Generic.List<EmptyOpening>();
        Wall wall = null;

        while ((wall=ForEachWall(wall)) != null) {
            for (int i=0; i < wall.openings.Count; i++) {
                Opening opening = wall.openings[i];
                if (opening.emptyOpening != null) {
                    empties.Add(opening.emptyOpening);
                }
            }
        }

        return empties;
    }

    public void PostSceneLoad(ApexFormat io=null, bool computeArcHeights=true) {
        // Empty openings are created before any of the rebuild steps below run.
        CreateEmptyOpenings();

        // The joint structure is built only when wall sides have not already been set.
        if (! WallVec.wallSidesHaveBeenSet) {
            WallJoint.CreateJointStructure();
        }

        // Every wall's first WallVec is switched to arc-height curve definition. Only curved ones
        // are then marked to rebuild their curve from it.
        if (computeArcHeights) {
            Wall wall = null;
            while ((wall=ForEachWall(wall)) != null) {
                wall.wallVecs[0].curveMethod = DefineCurveUsing.ArcHeight;

                if (wall.wallVecs[0].IsCurved()) {
                    wall.NeedUpdateCurveFromWallVec();
                }
            }
        }

        Deselect();

        UpdateAerialOrWalkthroughMode();

        // The minimap is refreshed only when a current storey exists.
        if (currentStorey != null) {
            minimap.DoOnSceneLoad(currentStorey.transform);
        }

        //Level UI

        settings.ApplyAutoLeveling();
        settings.ApplyAutoLevelUIStates();

        settings.ApplyEnvironmentSetting();

        settings.ApplySkybox();

        // Shows the scene name with an argument of 20 and, when a WindowsHelper instance exists,
        // puts the same name in the window title.
        DisplaySceneName(sceneName, 20);

        WindowsHelper windowsHelper = WindowsHelper.self;
        if (windowsHelper != null) {
            windowsHelper.SetWindowTitle("3D Walkthrough - "+sceneName);
        }

        // Mouse-wheel zoom state and the stored storey camera position start from zero for the
        // loaded scene.
        mouseWheelCameraDistance = 0.0f;
        mouseWheelCameraDistanceOffset = 0.0f;
        cameraStoreyPosition = Vector3.zero;

        ArchRoom.CheckDuplicateRoomNames();

        UpdateAllHoles();

        WallJoint.OptimiseAllPositions();

        // Lock repair runs when io is null or its version is below 7; for example, version 6 is
        // repaired while version 7 is not. Lock tests are cleared in both cases.
        if (io == null || io.version < 7) {
            WallVec.FixOldLocks();
        }
        WallVec.ClearLockTests();

        toolbar.Init(true);
        CloseAllMenus();

        //Build walls etc.
        Wall.AllNeedCutGeometry();

        bottomUIController.SetInteractable(true);

        // Clearing here, after the rebuild steps above, means the loaded scene starts with no
        // recorded modifications.
        SceneModified.Clear();

        Toolbar.levelMenu.OnLevelUpdate();
        Toolbar.roomMenu.OnRoomUpdate(currentRoom);
        Toolbar.modeMenu.OnModeUpdate(modeStatus);

        // These mode applications and level-menu sizing calls are deferred to the next frame
        // rather than run inside this call.
        Utils.CallMethodNextFrame(() => {
            SetSketchActive(sketchMode, true, false);
            SetPreviewActive(previewMode, true, false);
            SetAreaActive(areaMode, true, false);
            Apply2DAA(is2DMode);

            Toolbar.levelMenu.updateTruncation = true;
            Toolbar.levelMenu.UpdateTruncation();
            Toolbar.UpdateLevelMenuButtonSize();
        } );

        // In 2D mode the bottom UI is hidden and the room menu disabled, after the bottom UI was
        // made interactable above.
        if (is2DMode) {
            bottomUIController.Show(false);
            Toolbar.roomMenu.Enable(false);
        }

        Multiplayer.ResetNextNetId(false);

        //Should not be any undo actions
        if (! UndoAction.IsStackEmpty()) {
            UndoAction.LogAll("PostSceneLoad: undo stack should be empty", false);
            UndoAction.DeleteAll();
        }
    }

    /// <summary>
    /// Applies the room-name check, toolbar, geometry, bottom-UI, menu and minimap subset of
    /// PostSceneLoad after a floor is added. Unlike PostSceneLoad, it requires currentStorey to be
    /// non-null, because the minimap call dereferences it unconditionally.
    /// </summary>
    public void OnAddFloorRefresh() {
        ArchRoom.CheckDuplicateRoomNames();

        toolbar.Init(true);
        CloseAllMenus();

        Wall.AllNeedCutGeometry();

        bottomUIController.SetInteractable(true);

        Toolbar.levelMenu.OnLevelUpdate();
        Toolbar.modeMenu.OnModeUpdate(modeStatus);

        minimap.DoOnSceneLoad(currentStorey.transform);
    }

}
