using System.Collections.Generic;
using UnityEngine;

public partial class ReadIFC
{

    // READ ========================================================================================

    /*
    e.g.
    #50= IFCCARTESIANPOINT((0.,1460.,2700.));
    #67= IFCMAPPEDITEM(#67,#52);

    === Sample of Relevant Data ===

    #8 = CARTESIANPOINT((0., 0., 0.));
    #9 = DIRECTION((1., 0.;0.));
    #10 = DIRECTION((0., 0.;-1.));
    #11 = AXIS2PLACEMENT3D( #8, #9, #10);

    #12 = IFCWALLSTANDARDCASE('0kKpHN2pdiOhC4nB2ROXVK',#5,'Wall1#1','Basic Wall:90mm:20FF',$,#25,#47,$);
    #25 = IFCLOCALPLACEMENT(#23,#24);
    #24 = IFCAXIS2PLACEMENT3D(#3,#4,#2);
    #4 = IFCDIRECTION((0.,0.,-1.));  // Z AXIS
    #3 = IFCCARTESIANPOINT((0.,0.,0.));
    #2 = IFCDIRECTION((0.,1.,-0.));
    #23 = IFCLOCALPLACEMENT($,#22);
    #22 = IFCAXIS2PLACEMENT3D(#1,$,$);
    #1 = IFCCARTESIANPOINT((41087.,10063.10805073883,0.));
    #47 = IFCPRODUCTDEFINITIONSHAPE($,$,(#46));
    #46 = IFCSHAPEREPRESENTATION(#42,'Body','SweptSolid',(#45));
    #42 = IFCGEOMETRICREPRESENTATIONCONTEXT($,'3DModel',3,1.E-005,#40,$);
    #40 = IFCAXIS2PLACEMENT3D(#36,$,$);
    #36 = IFCCARTESIANPOINT((0.,0.,0.));
    #45 = IFCEXTRUDEDAREASOLID(#18,#26,#4,2700.);
    #18 = IFCRECTANGLEPROFILEDEF(.AREA.,$,#15,3199.79312768185,90.);
    #15 = IFCAXIS2PLACEMENT2D(#13,#14);
    #13 = IFCCARTESIANPOINT((-89.9572476368525,45.))
    #14 = IFCDIRECTION((-1.,0.))
    #26 = IFCAXIS2PLACEMENT3D(#16,$,$);
    #16 = IFCCARTESIANPOINT((1.59896656384092E-014,-1.19187553651451E-014,0.));
    #25 = IFCLOCALPLACEMENT(#23,#24);
    #24 = IFCAXIS2PLACEMENT3D(#3,#4,#2);

    #13 = IFCBUILDINGSTOREY('3C_KGSaFDJQAonDsVseqnE',#5,'Lower',$,$,#11,#28,'Lower',.ELEMENT.,300.);
    #11 = IFCLOCALPLACEMENT($,#10);
    #10 = IFCAXIS2PLACEMENT3D(#7,#8,#9);
    #7 = IFCCARTESIANPOINT((0.,0.,0.));
    #8 = IFCDIRECTION((0.,0.,1.));     // Z AXIS
    #9 = IFCDIRECTION((1.,0.,-0.));    // X AXIS
    */



    public void ReadLine(string line, ref List<IFCNode> nodeList)
    {
        IFCNode node;
        int i = Utils.SkipSpace(line, 0);
        if (i >= line.Length)
            return;

        // IFC Room Name: assumes Revit names all rooms
        //                nb. only saves rooms on current storey
        // e.g.   /* Room 'Kitchen' (3238.139, 2168.314) */)
        if (line.Substring(i,2) == "/*")
        {
            i = Utils.SkipSpace(line, i + 2);
            if (line.Substring(i, 6) == "Room '")
            {
                i += 6;
                int startIdx = i;
                while (i < line.Length && line[i] != '\'') i++;
                if (i >= line.Length) return;
                string name = line.Substring(startIdx, i - startIdx);
                i = Utils.SkipSpace(line, i + 1);
                if (line[i] != '(') return;
                i = Utils.SkipSpace(line, i + 1);
                Vector2 pt;
                pt.x = Utils.ReadFloat(line, ref i);
                i = Utils.SkipSpace(line, i);
                if (line[i] != ',') return;
                i = Utils.SkipSpace(line, i + 1);
                pt.y = Utils.ReadFloat(line, ref i);
                pt *= 0.001f;
                
                IFCRoomName roomName = new IFCRoomName();
                roomName.name = name;
                roomName.pt = pt;
                roomName.storeyIdx = currentStoreyIdx;
                roomNames.Add(roomName);
            }
            else
            // e.g.   /* Door 1 - Single, - */
            if (line.Substring(i, 5) == "Door ")
            {
                i = Utils.SkipSpace(line, i + 5);

                int num = Utils.ReadInt(line, ref i);

                // e.g. ' -  Single, - '
                i = Utils.SkipSpace(line, i);
                if (line[i] == '-')
                    i = Utils.SkipSpace(line, i + 1);
                int startIdx = i;
                while (i < line.Length && line[i] != ';' && line[i] != ',' && !char.IsWhiteSpace(line[i])) i++;
                if (i >= line.Length) return;

                // e.g. ' , 2;  0.3000'
                //      '        ^'
                IFCDoorParams doorParams = new IFCDoorParams();

                string typeStr = line.Substring(startIdx, i - startIdx);
                if (line[i] == ',') i++;   // the comma that ends the type
                i = Utils.SkipSpace(line, i);
                if (line[i] != ';' && line[i] != '*')
                {
                    doorParams.numPanels1 = Utils.ReadInt(line, ref i);
                    i = Utils.SkipSpace(line, i);
                    if (line[i] == ',')
                    {
                        i = Utils.SkipSpace(line, i + 1);
                        doorParams.numPanels2 = Utils.ReadInt(line, ref i);
                        i = Utils.SkipSpace(line, i);
                    }
                }


                // e.g. ' ; 0.3000'
                //      '  ^'
                if (line[i] == ';')
                    i = Utils.SkipSpace(line, i + 1);

                // e.g.    '0.3000'
                //              ^
                // Assuming negative numbers are for pleat doors without gap info
                if (char.IsDigit(line[i]) || line[i] == '-')
                    doorParams.openness = Utils.ReadFloat(line, ref i);

                if (Utils.StrSame(typeStr, "Single"))
                {
                    doorParams.type = Door.Type.Single;
                }
                else
                if (Utils.StrSame(typeStr, "Double"))
                {
                    doorParams.type = Door.Type.Double;
                }
                else
                if (Utils.StrSame(typeStr, "Bifold"))
                {
                    doorParams.type = Door.Type.Bifold;
                    Utils.Swap(ref doorParams.numPanels1, ref doorParams.numPanels2);
                }
                else
                if (Utils.StrSame(typeStr, "BifoldCentral"))
                {
                    doorParams.type = Door.Type.BifoldCentral;
                    Utils.Swap(ref doorParams.numPanels1, ref doorParams.numPanels2);
                }
                else
                if (Utils.StrSame(typeStr, "Slide1"))
                {
                    doorParams.type = Door.Type.Slide;
                }
                else
                if (Utils.StrSame(typeStr, "Slide2"))
                {
                    doorParams.type = Door.Type.Slide;
                    doorParams.numPanels2 = doorParams.numPanels1/2;
                    doorParams.numPanels1 -= doorParams.numPanels2;
                }
                else
                if (Utils.StrSame(typeStr, "SlideCavity"))
                {
                    doorParams.type = Door.Type.SlideCavity;
                }
                else
                if (Utils.StrSame(typeStr, "Garage"))
                {
                    doorParams.type = Door.Type.Garage;
                }

                Log ("IFC Door " + typeStr + ": " 
                    + doorParams.numPanels1 + ", "
                    + doorParams.numPanels2 + "; openness " + doorParams.openness);
                doorParamsList.Add(doorParams);
            }

            return;
        }

        // IFC node   e.g. #4= IFCPROJECT('0F_H6A7KT1I86kxclqu3UO',#2,$,$,$,$,$,$,$);
        if (line[i] != '#')
            return;

        i = Utils.SkipSpace(line, i + 1);
        node = new IFCNode();

        // get id
        node.id = Utils.ReadInt(line, ref i);
        i = Utils.SkipSpace(line, i);
        if (line[i] == '=') i++;
        i = Utils.SkipSpace(line, i);

        // get command
        int endIdx = i;
        while (endIdx < line.Length && line[endIdx] != '(' && !char.IsWhiteSpace(line[endIdx]))
            endIdx++;
        node.cmd = line.Substring(i, endIdx - i);
        i = endIdx;

        // get args
        node.args = ReadArgs(line, ref i);


        if (Utils.StrSame(node.cmd, "IfcBuildingStorey"))
            currentStoreyIdx++;

        nodeList.Add(node);
    }


    /*  #18= IFCUNITASSIGNMENT((#19,#25,#32,#38,#44,#48,#56,#62,#66,#72,#76,#80,#88));
        #388= IFCUNITASSIGNMENT((#19,#25,#32,#38,#44,#48,#492,#62,#389,#72,#392,#523,#88));
        #492= IFCCONVERSIONBASEDUNIT(#491,.LENGTHUNIT.,'INCH',#920);
            #920= IFCMEASUREWITHUNIT(IFCREAL(25.4),#921);
            #921= IFCSIUNIT(*,.LENGTHUNIT.,.MILLI.,.METRE.);*/

    public bool ReadUnits(int nodeIdx)
    {
        IFCNode node = nodes[nodeIdx];
        IFCNode measureUnitNode;
        if (!Utils.StrSame(node.cmd, "IfcUnitAssignment"))
            return false;

        globalScale = 1;
        string[] unitRef = ReadArray(node.args[0]);
        node = null;
        foreach (string unit in unitRef)
        {
            IFCNode unitNode = FindNode(unit);
            if (unitNode != null && unitNode.args.Length > 1 && Utils.StrSame(unitNode.args[1], ".LENGTHUNIT."))
            {
                node = unitNode;
                break;
            }
        }
        if (node == null)
            return false;

        if (Utils.StrSame(node.cmd, "IfcConversionBasedUnit"))
        {
            if (!Utils.StrSame(node.args[1], ".LENGTHUNIT."))
                return false;

            measureUnitNode = FindNode(node.args[3], "IfcMeasureWithUnit");
            if (measureUnitNode == null)
                return false;

            int offset = Utils.SkipExpected(measureUnitNode.args[0], 0, "IfcRatioMeasure(");
            if (offset > 0)
            {
                globalScale *= float.Parse(
                    measureUnitNode.args[0].Substring(offset, measureUnitNode.args[0].Length - offset - 1), System.Globalization.CultureInfo.InvariantCulture);
            }

            node = FindNode(measureUnitNode.args[1], "IfcSIUnit");
        }

        if (!Utils.StrSame(node.cmd, "IfcSIUnit"))
            return false;
        if (!Utils.StrSame(node.args[1], ".LENGTHUNIT."))
            return false;

        if (Utils.StrSame(node.args[2], ".MILLI."))
            globalScale *= 0.001f;
        else
        if (Utils.StrSame(node.args[2], ".CENTI."))
            globalScale *= 0.01f;

        Log("ReadUnits " + globalScale);
        return true;
    }


    /*  #13= IFCBUILDINGSTOREY('3C_KGSaFDJQAonDsVseqnE',#5,'Lower',$,$,#11,#28,'Lower',.ELEMENT.,300.);
        #11 = IFCLOCALPLACEMENT($,#10);
        #10 = IFCAXIS2PLACEMENT3D(#7,#8,#9);
        #7 = IFCCARTESIANPOINT((0.,0.,0.));
        #8 = IFCDIRECTION((0.,0.,1.));     // Z AXIS
        #9 = IFCDIRECTION((1.,0.,-0.));    // X AXIS
     */
    public bool ReadStorey(int nodeIdx)
    {
        IFCNode node = nodes[nodeIdx];
        if (!Utils.StrSame(node.cmd, "IfcBuildingStorey"))
            return false;
        Log("ReadStorey " + node.args[2]);

        Vector3 pos;
        Quaternion rotation;
        ReadTransform(out pos, out rotation, node.args[5]);

        string name = StripQuotes(node.args[2]);
        currentStorey = Storey.AddStorey(name, -1);
        pos.y += currentStorey.index * ceilingToFloor;
        currentStorey.transform.localPosition = pos;
        currentStorey.transform.localRotation = rotation;
        CameraController.self.currentStorey = currentStorey;

        return true;
    }


    /* #21= IFCWALLSTANDARDCASE('0wmZsFfuv7ORUj$yS$Ykj0',#5,'Wall1#14','Basic Wall:130mm Render both sides:19A15',$,#25,#25,$);
       #25 = IFCLOCALPLACEMENT(#23,#24);
       #24 = IFCAXIS2PLACEMENT3D(#1,#22,#18);
       #1 = IFCCARTESIANPOINT((-9936.128788,-12857.09633383264,2700.));
       #22 = IFCDIRECTION((0.,0.,1.));
       #18 = IFCDIRECTION((-1.,0.,0.));
       #23 = IFCLOCALPLACEMENT(#21,#20);
       #20 = IFCAXIS2PLACEMENT3D(#2,#19,#15);
       #2 = IFCCARTESIANPOINT((41087.,10063.10805073883,0.));
       #19 = IFCDIRECTION((0.,0.,-1.));
       #15 = IFCDIRECTION((0.,1.,-0.));
       #21 = IFCLOCALPLACEMENT($,#16);
       #16 = IFCAXIS2PLACEMENT3D(#3,#4,#5);
       #3 = IFCCARTESIANPOINT((41087.0000000019,6295.53777270535,-2700.000));
       #4 = IFCDIRECTION((0.,0.,1.));
       #5 = IFCDIRECTION((1.,0.,0.));*/

    public bool ReadWall(int nodeIdx)
    {
        IFCNode node = nodes[nodeIdx];
        if (!Utils.StrSame(node.cmd, "IfcWallStandardCase"))
            return false;

        ReadGeometry(GeometryType.WALL, node.args[6], node.args[2], node.args[5]);

        if (currentWall == null)
            return false;

        walls.Add(currentWall);

        WallSide side = null;
        Log("ReadWall " + node.args[2]);
        while ((side = currentWall.ForEachWallSide(side)) != null)
        {
            Log("  start " + side.start + ", end " + side.end);
        }

        return true;
    }

    /* #33= IFCOPENINGELEMENT('0$nHdOdmr2dQKNzlQoCd9l',#5,'Wall1#30:Opening',$,'Opening',#23,#48,$,.OPENING.);
       #23 = IFCLOCALPLACEMENT(#21,#22);
       #22 = IFCAXIS2PLACEMENT3D(#3,#4,#5);
       #4 = IFCDIRECTION((0.,0.,1.));
       #5 = IFCDIRECTION((1.,0.,0.));
       #48 = IFCPRODUCTDEFINITIONSHAPE('Body',$,(#47));
       #47 = IFCSHAPEREPRESENTATION(#46,'Body','SweptSolid',(#45));
       #46 = IFCGEOMETRICREPRESENTATIONCONTEXT($,'3DModel',3,1.E-005,#44,$)
       #44 = IFCAXIS2PLACEMENT3D(#36,#40,#32);
       #45 = IFCEXTRUDEDAREASOLID(#43,#35,#32,4399.140688056);
       #43 = IFCRECTANGLEPROFILEDEF(.AREA.,$,#41,1594.,5.);
       #41 = IFCAXIS2PLACEMENT3D(#39,#37);
       #39 = IFCCARTESIANPOINT((38689.999999999,2547.99999999999,1099.99999999999));
       #35 = IFCAXIS2PLACEMENT3D(#27,$,$);
       #27 = IFCCARTESIANPOINT((0.,0.,0.));
       #21 = IFCLOCALPLACEMENT(#19,#20);
       #20 = IFCAXIS2PLACEMENT3D(#2,#18,#14);
       #2 = IFCCARTESIANPOINT((41087.,10063.10805073883,0.));
       #19 = IFCLOCALPLACEMENT($,#16);
       #16 = IFCAXIS2PLACEMENT3D(#3,#4,#5);
       #3 = IFCCARTESIANPOINT((41087.0000000019,6295.53777270535,-2700.000));
       #4 = IFCDIRECTION((0.,0.,1.));
       #5 = IFCDIRECTION((1.,0.,0.));*/
    public bool ReadOpening(int nodeIdx)
    {
        IFCNode node = nodes[nodeIdx];
        if (!Utils.StrSame(node.cmd, "IfcOpeningElement"))
            return false;

        currentOpening = new Opening(currentWall);
        ReadGeometry(GeometryType.OPENING, node.args[6], node.args[2], node.args[5]);

        Log ("ReadOpening " + node.args[2] + ", start " 
            + currentOpening.startDist + ", end " 
            + currentOpening.endDist + ", bottom " 
            + currentOpening.bottom + ", top " 
            + currentOpening.top);

        return true;
    }


    /* #342= IFCRELFILLSELEMENT('3lziRpGy13Bftrdq0chbNH',#5,$,$,#59,#272);
       #59 = IFCDOOR('2$67_G_WbDuwfWr4ehilJc',#5,'Single-Flush:813x2032mm:407223',$,$,#57,#69,'407223',813.,2032.);
       #57 = IFCLOCALPLACEMENT(#55,#56);
       #56 = IFCAXIS2PLACEMENT3D(#37,#21,#25);
       #21 = IFCDIRECTION((0.,0.,1.));
       #25 = IFCDIRECTION((1.,0.,0.));
       #69 = IFCPRODUCTDEFINITIONSHAPE($,$,(#68));
       #68 = IFCSHAPEREPRESENTATION(#67,'SweptSolid','SweptSolid',(#66));
       #67 = IFCGEOMETRICREPRESENTATIONCONTEXT($,'3DModel',3,1.E-005,#1,$);
       #66 = IFCMAPPEDITEM(#65,#63);
       #65 = IFCREPRESENTATIONMAP(#60,#64);
       #60 = IFCDOORSTYLE('$KpW6D02yLoayS0hTrQxao',#5,'Single-Flush',$,$,$,(#65),#10,813.,2032.,$,0.,$,.SINGLE_SWING_LEFT.);
       #10 = IFCPROPERTYSET('2KJaNV2Ej9TfI8zOg$RLdB',#5,'Pset_DoorCommon',$,(#7,#9,#16,#17,#18,#19,#20,#24,#26));
       #7 = IFCPROPERTYSINGLEVALUE('IsExternal',$,IFCBOOLEAN(.F.),$);
       #9 = IFCPROPERTYSINGLEVALUE('EnergyPerformance',$,$,$);
       #16 = IFCPROPERTYSINGLEVALUE('FireExit',$,IFCBOOLEAN(.F.),$);
       #17 = IFCPROPERTYSINGLEVALUE('SelfClosing',$,IFCBOOLEAN(.F.),$);
       #18 = IFCPROPERTYSINGLEVALUE('SmokeStop',$,IFCBOOLEAN(.F.),$);
       #19 = IFCPROPERTYSINGLEVALUE('IsDraw',$,IFCBOOLEAN(.F.),$);
       #20 = IFCPROPERTYSINGLEVALUE('IsDecor',$,IFCBOOLEAN(.F.),$);
       #24 = IFCPROPERTYSINGLEVALUE('AcousticRating',$,IFCINTEGER(0),$);
       #26 = IFCPROPERTYSINGLEVALUE('Reference',$,IFCIDENTIFIER('407223'),$);
       #64 = IFCREPRESENTATIONMAP(#61,#59);
       #61 = IFCLABEL('Body');
       #63 = IFCCARTESIANTRANSFORMATIONOPERATOR3D(#23,$,#3,$,$);
       #23 = IFCCARTESIANPOINT((595.,0.,-0.0000000000013642420526596));
       #3 = IFCCARTESIANPOINT((6.3963074274852,-2214.16437591808,39.2432708149253));
       #37 = IFCCARTESIANPOINT((16964.9999999998,3012.00000000004,0.));
       #55 = IFCLOCALPLACEMENT(#38,#53);
       #53 = IFCAXIS2PLACEMENT3D(#39,$,$);
       #39 = IFCCARTESIANPOINT((326.499999999977,-2622.25011292185,45.2561097284779));
       #38 = IFCLOCALPLACEMENT(#36,#54);
       #54 = IFCAXIS2PLACEMENT3D(#2,#22,#14);
       #22 = IFCDIRECTION((0.,0.,1.));
       #2 = IFCCARTESIANPOINT((41087.,10063.10805073883,0.));
       #14 = IFCDIRECTION((0.,-1.,0.));
       #36 = IFCLOCALPLACEMENT($,#33);
       #33 = IFCAXIS2PLACEMENT3D(#31,#34,#30);
       #31 = IFCCARTESIANPOINT((41087.0000000011,6293.26012580504,-2700.));
       #34 = IFCDIRECTION((0.,0.,1.));
       #30 = IFCDIRECTION((-1.,0.,0.));
       */

    public bool ReadWindowOrDoor(ReadIFC readIFC, int nodeIdx)
    {
        IFCNode node = nodes[nodeIdx];
        if (!Utils.StrSame(node.cmd, "IfcRelFillsElement"))
            return false;

        node = FindNode(node.args[5]);
        if (Utils.StrSame(node.cmd, "IfcWindow"))
        {
            Log(" ReadWindow");
            Opening opening = currentOpening;       // ReadGeometry will override
            Window window = readIFC.CreateGameObject(GeometryType.WINDOW, node.args[2] ).GetComponent<Window>();
            opening.AttachOpening(window);
            return true;
        }

        if (Utils.StrSame(node.cmd, "IfcDoor"))
        {

            Opening opening = currentOpening;       // ReadGeometry will override
            IFCDoorParams doorParams;
            if (doorParamsList.Count > readIFC.doorIndex)
            {
                // richer information from /* Door 1 - Bifold, 3 , 2 2 */
                doorParams = doorParamsList[readIFC.doorIndex++];
            }
            else
            {
                // haven't got comment from IFC so make up parameters
                doorParams = new IFCDoorParams();
            }

            bool swingLeft = false;
            Vector3 origPos, origXAxis, origUpAxis;
            float thick;

            IFCNode nd = nodes[nodeIdx+1];
            if (Utils.StrSame(nd.cmd, "IfcDoorStyle"))
            {
                if (Utils.StrSame(nd.args[8], ".SINGLE_SWING_LEFT."))
                    swingLeft = true;
            }
            ReadTransform(out origPos, out origXAxis, out origUpAxis, node.args[5]);    // Door
            bool onPositiveSide = origXAxis.x > 0;
            bool hingeAtStart = swingLeft == onPositiveSide;

            // #328= IFCPRODUCTDEFINITIONSHAPE('Body',$,(#327));
            //   #327= IFCSHAPEREPRESENTATION(#326,'Body','SweptSolid',(#325));
            //     #325= IFCEXTRUDEDAREASOLID(#323,#320,#315,
            //           0.999999999999901);    // door thickness
            thick = 0.04f;  // 40mm
            nd = FindNode(node.args[6], "IfcProductDefinitionShape");
            if (nd != null)
            {
                string[] repRef = ReadArray(nd.args[2]);
                if (repRef != null && repRef.Length > 0)
                {
                    nd = FindNode(repRef[0], "IfcShapeRepresentation");
                    if (nd != null)
                    {
                        repRef = ReadArray(nd.args[3]);
                        if (repRef != null && repRef.Length > 0)
                        {
                            nd = FindNode(repRef[0], "IfcExtrudedAreaSolid");
                            if (nd != null)
                            {
                                thick = ReadDist(nd.args[3]);
                            }
                        }
                    }
                }
            }

            if (doorParams.type == Door.Type.Garage)
                thick = 0.02f;

            // #384= IFCPROPERTYSINGLEVALUE('Frame Depth','Thickness of door, not including lining.',  IFCPOSITIVELENGTHMEASURE(50.),$);
            string name = StripQuotes(node.args[2]);

            Door door = Multiplayer.Instantiate(doorRootPrefab, name).GetComponent<Door>();
            opening.AttachOpening(door);

            door.swingLeft = swingLeft;
            door.hingeAtStart = hingeAtStart;
            door.thickness = thick;
            door.SetType(doorParams.type, doorParams.numPanels1, doorParams.numPanels2);
            Log (" ReadDoor: swing " + (swingLeft ? "left" : "right")
                    + ", onPositiveSide " + onPositiveSide
                    + ", hinge at " + (hingeAtStart ? "start" : "end")
                    + ", " + door.thickness + " thick, "
                    + door.type + " " + door.numPanels1 + ", " + door.numPanels2
                    + ", openness " + doorParams.openness);
            door.thickness = 0;
            return true;
        }

        return false;
    }


    /* #5026= IFCBUILDINGELEMENTPROXY('0JDN3iwAPEVe4N$UNYgoGs',#5,'Stairs_Flight1',$,$,#5024,#6098,$,$);
       #5024 = IFCLOCALPLACEMENT(#5022,#5023);
       #5023 = IFCAXIS2PLACEMENT3D(#7003,#21,#25);
       #21 = IFCDIRECTION((0.,0.,1.));
       #25 = IFCDIRECTION((1.,0.,0.));
       #6098 = IFCPRODUCTDEFINITIONSHAPE($,$,(#6097));
       #6097 = IFCSHAPEREPRESENTATION(#42,'Body','MappedRepresentation',(#6096));
       #6096 = IFCMAPPEDITEM(#6094,#6093);
       #6094 = IFCREPRESENTATIONMAP(#6090,#6095);
       #6090 = IFCAXIS2PLACEMENT3D(#7031,#7039,#7035);
       #6095 = IFCSHAPEREPRESENTATION(#42,'Body','Tessellation',(#6092));
       #6092 = IFCTRIANGULATEDFACESET(#6088,$,.F.,(),$);
       #6088 = IFCCARTESIANPOINTLIST3D((
            (5400.,-2220.14084275254,2900.),
            (6350.,-2220.14084275254,3043.),
            (6350.,-2380.13507490095,3043.),
            (5400.,-2380.13507490095,2900.),
            (5400.,-2220.13781390762,3200.),
            (6350.,-2220.13781390762,3200.),
            (6350.,-2380.13204605603,3200.),
            (5400.,-2380.13204605603,3200.),
            (5400.,-2220.14084275254,5300.),
            (6350.,-2220.14084275254,5300.),
            (6350.,-2380.13507490095,5300.),
            (5400.,-2380.13507490095,5300.),
            (5400.,-2220.13781390762,5600.),
            (6350.,-2220.13781390762,5600.),
            (6350.,-2380.13204605603,5600.),
            (5400.,-2380.13204605603,5600.),
            (5400.,-2220.14084275254,7700.),
            (6350.,-2220.14084275254,7700.),
            (6350.,-2380.13507490095,7700.),
            (5400.,-2380.13507490095,7700.),
            (5400.,-2220.14084275254,8000.),
            (6350.,-2220.14084275254,8000.),
            (6350.,-2380.13507490095,8000.),
            (5400.,-2380.13507490095,8000.)));
       #6093 = IFCCARTESIANTRANSFORMATIONOPERATOR3D(#6087,$,#6075,$,$);
       #6087 = IFCCARTESIANPOINT((0.,1155.,0.));
       #6075 = IFCCARTESIANPOINT((14091.8522192884,2500.,4200.));
       #7031 = IFCCARTESIANPOINT((0.,0.,0.));
       #7039 = IFCDIRECTION((0.,0.,1.));
       #7035 = IFCDIRECTION((1.,0.,0.));
       #7003 = IFCCARTESIANPOINT((41087.,10063.10805073883,0.));
       #5022 = IFCLOCALPLACEMENT(#5020,#5021);
       #5021 = IFCAXIS2PLACEMENT3D(#7007,#19,#24);
       #7007 = IFCCARTESIANPOINT((-14091.8522192884,-9186.01023722555,2700.));
       #19 = IFCDIRECTION((0.,0.,1.));
       #24 = IFCDIRECTION((0.,1.,0.));
       #5020 = IFCLOCALPLACEMENT($,#5014);
       #5014 = IFCAXIS2PLACEMENT3D(#5006,#5012,#5008);
       #5006 = IFCCARTESIANPOINT((47091.8522192913,11527.01808998,2700.));
       #5012 = IFCDIRECTION((0.,0.,1.));
       #5008 = IFCDIRECTION((1.,0.,0.));
        */

    public bool ReadObject(int nodeIdx)
    {
        IFCNode node = nodes[nodeIdx];
        if (!Utils.StrSame(node.cmd, "IfcBuildingElementProxy"))
            return false;

        string name = node.args[2];
        if (Utils.StrSame(StripTrailingNumber(StripQuotes(name)), "Joiner"))
        {
            // joiner means there was no stairs object
            return false;
        }

        Mesh mesh = ReadGeometry(GeometryType.OBJECT, node.args[6], name, node.args[5]);
        if (mesh != null)
        {
            Log("ReadObject " + name + ", " + mesh.triangles.Length + " tris, " + mesh.vertexCount + " verts");
        }

        return true;
    }


    // some duplicate types have _1, _2 appended
    static string StripTrailingNumber(string name)
    {
        int idx = name.Length - 1;
        for (; idx > 0; idx--)
        {
            if (!char.IsDigit(name[idx]))
                break;
        }
        string strippedName = name;
        if (idx > 0 && name[idx] == '_')
            strippedName = name.Substring(0, idx);
        return strippedName;
    }


    public GameObject InstantiateObject(string name, SharedObjectInfo info,
        int uniqueId = -1, bool fromIFC = false, int ioVersion = 0)
    {
        if (string.IsNullOrEmpty(name)) return null;

        string strippedName = StripTrailingNumber(name);

        if (fromIFC && strippedName == name)
            return null;

        if (Utils.StrSame(strippedName, "Joiner"))
            strippedName = "Winder Square";
        else
        if (Utils.StrSame(strippedName, "Spiral staircase"))
            strippedName = "Spiral Stairs";

        GameObject obj;
        string url;

        if (uniqueId >= 0)
        {
            url = ObjectIdMap.FindURL(uniqueId);
        }
        else
        {
            url = ObjectIdMap.FindURL(strippedName, ioVersion );
        }

        obj = CameraController.self.StartImportingObject(url, strippedName, info, null, false);
        if (obj != null)
            obj.name = name;

        return obj;
    }



    // IfcBuildingElementProxy in GeometricRepresentationContext
    public Mesh ReadGeometry(GeometryType type, string shapeRef, string name, string xformRef)
    {
        IFCNode node = FindNode(shapeRef, "IfcProductDefinitionShape");
        if (node == null) return null;

        name = StripQuotes(name);

        // en
        //   #5026= IFCBUILDINGELEMENTPROXY('0JDN3iwAPEVe4N$UNYgoGs',#5,'Stairs_Flight1',$,$,#5024,#6098,$,$);
        //   #6098 = IFCPRODUCTDEFINITIONSHAPE($,$,(#6097));
        //   #6097 = IFCSHAPEREPRESENTATION(#42,'Body','MappedRepresentation',(#6096));
        string[] shapeReps = ReadArray(node.args[2]);

        List<Mesh> outMeshes = new List<Mesh>();
        for (int i = 0; i < shapeReps.Length; i++)
        {
            node = FindNode(shapeReps[i], "IfcShapeRepresentation");

            // en
            //   #6096 = IFCMAPPEDITEM(#6094,#6093);
            string[] repItems = ReadArray(node.args[3]);

            for (int j = 0; j < repItems.Length; j++)
            {
                node = FindNode(shapeReps[i], "IfcShapeRepresentation");
                if (Utils.StrSame(node.args[1], "'Axis'") &&
                    Utils.StrSame(node.args[2], "'Curve2D'"))
                {
                    continue;
                }

                // http://www.buildingsmart-tech.org/implementation/get-started/ifc-guide/introduction
                // There are several ways to represent the body geometry, the most important ones are:

                // Analytical CSG (Constructive solid geometry). Analytical representation is a mathematical description 
                // of the geometry and whenever exchanged preserves the complete information content. There are two 
                // modellers that could be used: Binary SOLID Models (Boundary-Representation - B-Rep) and CSG Trees. 
                // Both are embodied in the ExtrudedAreaSolid, FacetedBrep, Solid primitives and half spaces.

                // Faceted Representation. Tessellated CAD data is very large and may have faceting errors, which is 
                // not suitable for a high quality exchange and internal representation. These kind of
                // geometrical data representation should be avoided if possible.

                // Mapped Items. In engineering (e.g. bridge engineering) it is quite common to exchange and reuse the
                // same object more then once. To avoid data duplication, IFC supports multiple objects sharing a
                // geometry instance. The geometry instance is stored at a separate location using mapped items
                // and multiple objects could reference the same geometry instance using MappedRepresentations.

                if (Utils.StrSame(node.args[1], "'Body'") &&
                    Utils.StrSame(node.args[2], "'SweptSolid'"))
                {
                    // #45= IFCEXTRUDEDAREASOLID(#18,#26,#4,2700.);
                    //   #18= IFCRECTANGLEPROFILEDEF(.AREA.,$,#15,3199.79312768185,90.); -- width, thickness
                    //   #26 = IFCAXIS2PLACEMENT3D(#16,$,$);
                    //   #4 = IFCDIRECTION((0.,0.,-1.));
                    node = FindNode(repItems[j], "IfcExtrudedAreaSolid");
                    if (node == null) continue;

                    Vector3 pos;
                    Quaternion rotation;
                    ReadTransform(out pos, out rotation, node.args[1]);

                    float height = ReadDist(node.args[3]);

                    // extrusion direction/normal
                    IFCNode dirNode = FindNode(node.args[2], "IfcDirection");
                    Vector3 normal = ReadVec(dirNode.args[0]);
                    normal = rotation * normal;

                    node = FindNode(node.args[0]);

                    if (Utils.StrSame(node.cmd, "IfcArbitraryClosedProfileDef") ||
                        Utils.StrSame(node.cmd, "IfcArbitraryProfileDefWithVoids"))
                    {
                        // #18= IFCARBITRARYCLOSEDPROFILEDEF(.AREA.,#5049,#7027);
                        // #5049= IFCPOLYLINE((#23,#5047));
                        if (!Utils.StrSame(node.args[0], ".AREA."))
                            LogError("Expected .AREA.");

                        node = FindNode(node.args[2]);

                        Vector3[] pts;
                        Vector3 arcCentre = Vector3.zero;
                        List<float> arcRadius = null;     // only used for walls
                        List<bool> arcClockwise = null;   // only used for walls

                        // anti-clocwise polyline
                        int vertexCount = 0;
                        if (Utils.StrSame(node.cmd, "IfcPolyLine"))
                        {
                            string[] pointRefs = ReadArray(node.args[0]);
                            vertexCount = pointRefs.Length;
                            if (pointRefs[0] == pointRefs[vertexCount - 1])
                                vertexCount--;      // bottom == end point

                            pts = new Vector3[vertexCount];
                            for (int k = 0; k < vertexCount; k++)
                            {
                                node = FindNode(pointRefs[k], "IfcCartesianPoint");
                                pts[k] = rotation * ReadPt(node.args[0]) + pos;
                            }
                        }

                        // #5049= IFCCOMPOSITECURVE((#7023,#7025,#7026),.F.);
                        // #7023= IFCCOMPOSITECURVESEGMENT(.CONTINUOUS.,.T.,#7019);
                        // #7019= IFCTRIMMEDCURVE(#7005,(#6081),(#7017),.T.,.CARTESIAN.);
                        // #7005= IFCCIRCLE(#7003,1939.87213857381);
                        // #6081= IFCCARTESIANPOINT((0.,0.));
                        // #7017= IFCCARTESIANPOINT((-1939.87213857381,0.));
                        else
                        if (Utils.StrSame(node.cmd, "IfcCompositeCurve"))
                        {
                            string[] compSegs = ReadArray(node.args[0]);
                            vertexCount = compSegs.Length;

                            List<Vector3> tpts = new List<Vector3>();
                            arcRadius = new List<float>();
                            arcClockwise = new List<bool>();

                            for (int k = 0; k < vertexCount; k++)
                            {
                                node = FindNode(compSegs[k], "IfcCompositeCurveSegment");
                                bool reverse = Utils.StrSame(node.args[1], ".F.");

                                node = FindNode(node.args[2]);

                                if (Utils.StrSame(node.cmd, "IfcPolyLine"))
                                {
                                    string[] pointRefs = ReadArray(node.args[0]);
                                    int n = pointRefs.Length;   // for > 2 polyline sides

                                    for (int l = 0; l < n - 1; l++)
                                    {
                                        // if polyline is reversed, produces tidy polylines - last pt is first on reversed line
                                        // bottom refs.Length - 1 to avoid duplicate of middle point when 3 sides kept
                                        int idx = l;
                                        if (reverse)
                                            idx = n - 1 - idx;

                                        node = FindNode(pointRefs[idx], "IfcCartesianPoint");
                                        tpts.Add(rotation * ReadPt(node.args[0]) + pos);
                                        arcRadius.Add(0);
                                        arcClockwise.Add(true);
                                    }
                                }
                                else
                                if (Utils.StrSame(node.cmd, "IfcTrimmedCurve"))
                                {
                                    bool clockwise = reverse;
                                    if (Utils.StrSame(node.args[3], ".F."))
                                        clockwise = !clockwise;

                                    IFCNode circleNode = FindNode(node.args[0], "IfcCircle");
                                    Vector3 axis, xAxis;
                                    float r = ReadDist(circleNode.args[1]);
                                    ReadTransform(out arcCentre, out axis, out xAxis, circleNode.args[0]);
                                    arcCentre = rotation * arcCentre + pos;

                                    // NOTE: the angles are bogus. When read w. Utils.To2D(startPos - arcCentre),
                                    // they start clockwise from the y-axis, not in the middle of the arc
                                    string[] trimRefs = ReadArray(node.args[1]);
                                    dirNode = FindNode(trimRefs[0], "IfcCartesianPoint");
                                    Vector3 startPos = rotation * ReadPt(dirNode.args[0]) + pos;

                                    trimRefs = ReadArray(node.args[2]);
                                    dirNode = FindNode(trimRefs[0], "IfcCartesianPoint");
                                    Vector3 endPos = rotation * ReadPt(dirNode.args[0]) + pos;

                                    if (clockwise)
                                    {
                                        Utils.Swap(ref startPos, ref endPos);
                                    }

                                    tpts.Add(startPos);
                                    arcRadius.Add(r);
                                    arcClockwise.Add(clockwise);
                                }
                                else
                                {
                                    LogError("Expected IfcPolyLine or IfcTrimmedCurve");
                                }
                            }
                            pts = tpts.ToArray();
                        }
                        else
                        {
                            continue;
                        }


                        // create meshes
                        if (type == GeometryType.WALL)
                        {
                            GameObject wallObj = CreateGameObject(type, name, null, xformRef);
                            currentWall = wallObj.GetComponent<Wall>();
                            if (currentWall == null)
                                return null;
                            currentWall.SetInternalHeight(height, false, false);
                            currentWall.arcCentre = currentWall.TransformPoint(arcCentre);

                            // assumes wallSides are clockwise and thus coming out of MakePolyline
                            // this is also the most convenient format to create wall sides in
                            vertexCount = pts.Length;
                            for (int j2 = 0; j2 < vertexCount; j2++)
                            {
                                int next = Utils.IncMod(j2, vertexCount);
                                Vector3 pt2 = pts[next];
                                Vector3 ptA = currentWall.transform.TransformPoint(pts[j2]);
                                Vector3 ptB = currentWall.transform.TransformPoint(pt2);
                                ptA.y = 0;
                                ptB.y = 0;
                                Vector3 diff = pt2 - pts[j2];
                                wallObj = CreateGameObject(GeometryType.WALL_SIDE, name + "_Side_" + j2);
                                WallSide wallSide = wallObj.GetComponent<WallSide>();
                                wallSide.Init();
                                wallSide.wall = currentWall;
                                wallSide.SetEndPoints(ptA, ptB);
                                if (arcRadius != null)
                                {
                                    wallSide.radius = (arcRadius[j2]);
                                    if (!wallSide.IsCurved())
                                        wallSide.isCap = true;
                                }
                                else
                                if (!Utils.AlmostZero(diff.y, eps) || !Utils.AlmostZero(diff.z, eps))
                                {
                                    // wall side isn't vertical on final wall poly
                                    wallSide.isCap = true;
                                }
                                if (arcClockwise != null)
                                {
                                    wallSide.arcClockwise = (arcClockwise[j2]);
                                }

                                currentWall.AppendWallSide(wallSide);
                            }

                            if (currentWall.firstSide == null)
                                LogError ("Wall " + name + ": no sides");

                            // fix wall sides so we got one cap when end points line up
                            WallSide prev = null;   // last internal side
                            WallSide side = null;
                            while ((side = currentWall.ForEachWallSide(side)) != null)
                            {
                                if (side.isCap)
                                {
                                    if (prev == null)
                                        prev = side;
                                    continue;
                                }

                                // assumes all wall sides are clockwise and produced by polyline different to other rooms
                                if (prev != null &&
                                    prev.nextInWall != side)
                                {
                                    // delete redundant internal sides
                                    WallSide side2 = prev;
                                    while (side2 != side)
                                    {
                                        side2.discard = true;
                                        side2 = side2.nextInWall;
                                    }
                                }

                                prev = null;
                            }

                            // wall pts ended up clockwise? try again
                            if (prev != null && currentWall.ForEachWallSide(prev) != null)
                            {
                                side = prev;
                                while (side != null)
                                {
                                    side.discard = true;
                                    side = currentWall.ForEachWallSide(side);
                                }
                            }

                            return null;
                        }

                        outMeshes.Add(Utils.CreateExtrusion(pts, normal, 0, height));
                    }
                    else
                    if (Utils.StrSame(node.cmd, "IfcRectangleProfileDef"))
                    {
                        // #18= IFCRECTANGLEPROFILEDEF(.AREA.,$,#15,3199.79312768185,90.);
                        // #15 = IFCAXIS2PLACEMENT2D(#13,#14);
                        // #13 = IFCCARTESIANPOINT((-89.9572476368525,45.))  - centred on local origin
                        // #14 = IFCDIRECTION((-1.,0.))                      - of each piece
                        if (!Utils.StrSame(node.args[0], ".AREA."))
                            LogError("Expected .AREA.");

                        float wid = ReadDist(node.args[3]) / 2;
                        float dep = ReadDist(node.args[4]) / 2;
                        Vector3 xpos;
                        Quaternion xrot;
                        ReadTransform(out xpos, out xrot, node.args[2]);

                        // produce min, max y points to avoid deformed parallelogram meshes and excess verts in CI mesh
                        Vector3[] pts = new Vector3[4];
                        pts[0].Set(-wid, 0, -dep);
                        pts[1].Set(-wid, 0, dep);
                        pts[2].Set( wid, 0, dep);
                        pts[3].Set( wid, 0, -dep);

                        for (int k = 0; k < 4; k++)
                        {
                            pts[k] = xrot * pts[k] + xpos;
                            pts[k] = rotation * pts[k] + pos;
                        }

                        // just using this as opening marker, I think. just there to cut holes in room mesh
                        if (type == GeometryType.OPENING && currentWall != null && currentOpening != null)
                        {
                            ReadTransform(out pos, out rotation, xformRef);

                            for (int k = 0; k < 4; k++)
                            {
                                pts[k] = rotation * pts[k] + pos;
                            }

                            // region in new coords (z will be 0)
                            Vector3 bl, tr;
                            Utils.GetBBox(out bl, out tr, pts);
                            currentOpening.bottom = bl.y;
                            currentOpening.top = tr.y;
                            currentOpening.startDist = bl.x;
                            currentOpening.endDist = tr.x;
                            return null;
                        }

                        outMeshes.Add(Utils.CreateExtrusion(pts, normal, 0, height) );
                    }
                }
            }
        }
        
        if (outMeshes.Count <= 0) return null;  // no geometry meeting parameters

        // combine meshes
        CombineInstance[] combine = new CombineInstance[outMeshes.Count];
        for (int i = 0; i < outMeshes.Count; i++)
        {
            combine[i].mesh = outMeshes[i];
        }
        Mesh combinedMesh = Utils.CombineMeshes(combine, true, false);
        combinedMesh.name = name;

        GameObject obj = CreateGameObject(type, name, null, xformRef);
        SetObjectMesh(obj, combinedMesh);

        if (type == GeometryType.OBJECT && obj != null)
        {
            SharedObjectInfo info = null;
            // include ScaleNode with new mesh size
            GameObject connectorObj = InstantiateObject(combinedMesh.name, info, -1, true);
            GameObject scaleNodeObj = Utils.FindChildWithTag(connectorObj, "ScaleNode");
            if (scaleNodeObj == null)
                scaleNodeObj = connectorObj;

            GameObject scaleObj = null; 
            if (scaleNodeObj != null && scaleNodeObj.transform.childCount > 0)
            {
                scaleObj = scaleNodeObj.transform.GetChild(0).gameObject;
            }

            if (scaleObj != null)
            {
                Vector3 bl, tr;
                Utils.GetBBox(out bl, out tr, combinedMesh.vertices);

                ObjectInfo modelInfo = connectorObj.GetComponent<ObjectInfo>();
                ObjectInfo scaleObjInfo = scaleObj.GetComponent<ObjectInfo>();
                if (scaleObjInfo != null && modelInfo != null)
                    modelInfo.InheritFrom(scaleObjInfo);

                connectorObj.transform.localPosition = obj.transform.localPosition;
                connectorObj.transform.localRotation = obj.transform.localRotation;

                Vector3 bl_collider, tr_collider;
                Utils.GetRelativeColliderBBox(scaleObj, connectorObj.transform, out bl_collider, out tr_collider);
                info = ObjectIdMap.Find(connectorObj);
                if (info.usePrefabHeight)
                {
                    origMaxYMap.Add(connectorObj, tr.y);
                    tr.y = bl.y + tr_collider.y - bl_collider.y;
                }

                // project connectorObj to floor
                Vector3 pos = (bl + tr) / 2;
                pos.y = 0;
                connectorObj.transform.localPosition =
                        connectorObj.transform.TransformPoint(pos);

                modelInfo.SetSize(tr - bl);

                // replace geometry object with connector object
                connectorObj.transform.SetParent(obj.transform.parent, false);
                connectorObj.name = obj.name;
                ConvertOldStairs(connectorObj, combinedMesh);

                DestroyImmediate(obj);      // the one in outMeshes, outside of parents
                DestroyImmediate(combinedMesh);

                combinedMesh = null;
            }
        }

        return combinedMesh;
    }

    // old IFC stairs with rotated box meshes and stair elevation jumble
    // get stair parameters from mesh and convert to single wind/spiral
    public static void ConvertOldStairs(GameObject obj, Mesh mesh)
    {
        Stairs stairs = CameraController.GetStairs(obj);
        if (stairs == null) return;

        ObjectInfo objInfo = obj.GetComponent<ObjectInfo>();

        if (Utils.StrNSame(obj.name, "Spiral staircase"))
        {
            // current spiral mesh
            // - radius is fixed outer 110 (see StairControl width)
            // - inner radius ~= 20% is min, 22.5deg proportional to 20% is avg
            // - similar to getting stair params from arc below
            // - if action center is stair center, not avg. radius, spiral stairs snap when rotated
            float ratio = objInfo.dimensions.z/4;
            float radius = 5.4977875f*ratio;
            objInfo.SetSize(new Vector3(
                radius,
                objInfo.dimensions.y, objInfo.dimensions.z/2), false);
            stairs.SetCurvature(ratio, true);

            // mesh now spans 0 - 45deg instead of -22.5 - 22.5deg (to include central rail)
            Vector3 rot = obj.transform.localEulerAngles;
            rot.y += 22.5f;
            obj.transform.localEulerAngles = rot;

            // swapped prefab at 22.5deg from spiral so move it outwards, so it's on stairs
            Vector3 delta = new Vector3 (0, 0, ratio);  // old hack for thin stairs
            delta = obj.transform.TransformVector(delta);
            obj.transform.localPosition += delta;
        }
        else
        {
            // find direction of arc from vertices
            Vector3 maxX = new Vector3(float.MaxValue, 0, 0);
            Vector3 minX = new Vector3(float.MinValue, 0, 0);
            for (int i = 0; i < mesh.vertices.Length; i++)
            {
                Vector3 pt = mesh.vertices[i];
                if (pt.x < maxX.x) maxX = pt;
                if (pt.x > minX.x) minX = pt;
            }

            if (maxX.y > minX.y)
            {
                // clockwise arc, flip
                Vector3 rot = obj.transform.localEulerAngles;
                rot.y += 180;
                obj.transform.localEulerAngles = rot;
            }
        }
    }

    public WallSide NextWallSide(ref int wallIdx, WallSide side)
    {
        if (side == null)
        {
            wallIdx = 0;
            side = walls[wallIdx].firstSide;
        }
        else
            side = walls[wallIdx].ForEachWallSide(side);

        while (side == null)
        {
            wallIdx++;
            if (wallIdx >= walls.Count)
            {
                side = null;
                return null;
            }
            side = walls[wallIdx].firstSide;
        }

        return side;
    }



    // instantiates root game object that can be update-positioned but without mesh
    public GameObject CreateGameObject(GeometryType type, string name, Transform parent = null, string xformRef = null)
    {
        GameObject prefab = null;
        StairType stairType = StairType.Normal;
        if (type == GeometryType.WALL)
        {
            prefab = wallPrefab;
        }
        else
        if (type == GeometryType.WALL_SIDE)
        {
            prefab = wallSidePrefab;
        }
        else
        if (type == GeometryType.DOWNLIGHT)
        {
            prefab = downlightPrefab;
        }
        else
        if (type == GeometryType.SKIRTING)
        {
            prefab = skirtingPrefab;
        }
        else
        if (type == GeometryType.CORNICE)
        {
            prefab = cornicePrefab;
        }
        else 
        if (type == GeometryType.ARCHITRAVE)
        {
            prefab = architravePrefab;
        }
        else
        if (type == GeometryType.WINDOW)
        {
            prefab = windowPrefab;
        }
        else
        if (Utils.StrNSame(name, "Stair"))
        {
            prefab = stairsPrefab;
        }
        else
        if (Utils.StrNSame(name, "Joiner"))
        {
            prefab = stairsPrefab;
            stairType = StairType.SquareWinder;
        }
        else
        if (Utils.StrNSame(name, "Spiral staircase"))
        {
            prefab = stairsPrefab;
            stairType = StairType.Spiral;
        }
        else
        if (Utils.StrNSame(name, "Deck"))
        {
            prefab = fixedPrefab;
        }
        else
        {
            prefab = objectPrefab;
        }

        Vector3 pt;
        Quaternion rotation;
        if (xformRef != null)
            ReadTransform(out pt, out rotation, xformRef);
        else
        {
            pt = Vector3.zero;
            rotation = Quaternion.identity;
        }


        // get parent
        if (parent == null)
        {
            if (type == GeometryType.OPENING && wallNode != null)
            {
                parent = wallNode.transform;
            }
            else
            if (type == GeometryType.WALL_SIDE && currentStorey.wallSides != null)
            {
                parent = currentStorey.wallSides;
            }
            else
            if (currentStorey != null)
            {
                parent = currentStorey.transform;
            }
        }

        GameObject obj = Multiplayer.Instantiate(prefab, name, parent);
        obj.transform.localPosition = pt;
        obj.transform.localRotation = rotation;

        if (type == GeometryType.WALL)
        {
            wallNode = obj;
            Wall wall = obj.GetComponent<Wall>();
            if (wall != null)
                wall.InitNewWall(DefineCurveUsing.Radius);
        }

        Stairs stairs = CameraController.GetStairs(obj);
        if (stairs != null)
        {
            stairs.SetType(stairType);
        }

        return obj;
    }


    public void SetObjectMesh(GameObject obj, Mesh mesh)
    {
        obj.name = mesh.name;
        Utils.SetObjectMesh(obj, mesh, null, 0, true /*graphicOnly*/);
    }



    // works for points, dirs and Cartesian Transform Operators (mapped mesh pos/orient)
    // can feed in a non-precise direction
    public void ReadTransform(out Vector3 pos, out Vector3 xAxis, out Vector3 upAxis, string str)
    {
        IFCNode node;

        node = FindNode(str, "IfcLocalPlacement");
        if (node != null)
            node = FindNode(node.args[1], "IfcAxis2Placement3D");
        else
        if ((node = FindNode(str, "IfcAxis2Placement3D")) == null)
            node = FindNode(str, "IfcAxis2Placement2D");

        int i = 0;
        IFCNode node2 = FindNode(node.args[i++], "IfcCartesianPoint");
        pos = ReadPt(node2.args[0]);

        // z axis - assumes we have x and z axis to define orientation
        upAxis = new Vector3(0, 1, 0);      // IFC uses Z for up
        if (node.args.Length >= 3)
        {
            node2 = FindNode(node.args[i++], "IfcDirection");
            if (node2 != null)
            {
                upAxis = ReadVec(node2.args[0], upAxis.x, upAxis.y, upAxis.z);
            }
        }

        // x axis
        xAxis = new Vector3(1, 0, 0);       // IFC defaults to x axis if unlisted
        node2 = FindNode(node.args[i++], "IfcDirection");
        if (node2 != null)
        {
            xAxis = ReadVec(node2.args[0], xAxis.x, xAxis.y, xAxis.z);
        }
    }



    public void ReadTransform(out Vector3 pos, out Quaternion rotation, string str)
    {
        Vector3 xAxis, yAxis;
        ReadTransform(out pos, out xAxis, out yAxis, str);

        Vector3 zAxis = Vector3.Cross(xAxis, yAxis);
        rotation = Quaternion.LookRotation(zAxis, yAxis);
    }



    public float ReadDist(string str)
    {
        return float.Parse(str, System.Globalization.CultureInfo.InvariantCulture) * globalScale;
    }



    public Vector3 ReadPt(string str)
    {
        return ReadVec(str) * globalScale;
    }



    // DIRECTION((1., 0.,0.));
    // DIRECTION((0., 0.,-1.));
    // DIRECTION((1., 0.));
    public Vector3 ReadVec(string str, float defX = 0, float defY = 0, float defZ = 0)
    {
        int i = Utils.SkipSpace(str, 0);
        if (str[i] == '(')
            i = Utils.SkipSpace(str, i + 1);

        Vector3 vec = new Vector3(defX, defY, defZ);
        int endIdx = Utils.SkipTo(str, i, ",)");
        vec.x = float.Parse(str.Substring(i, endIdx - i), System.Globalization.CultureInfo.InvariantCulture);
        if (endIdx >= str.Length || str[endIdx] == ')')
            return vec;

        i = endIdx + 1;
        endIdx = Utils.SkipTo(str, i, ",)");
        vec.z = float.Parse(str.Substring(i, endIdx - i), System.Globalization.CultureInfo.InvariantCulture);
        if (endIdx >= str.Length || str[endIdx] == ')')
            return vec;

        i = endIdx + 1;
        endIdx = Utils.SkipTo(str, i, ",)");
        vec.y = float.Parse(str.Substring(i, endIdx - i), System.Globalization.CultureInfo.InvariantCulture);

        return vec;
    }



    public IFCNode FindNode(string refName, string cmd = null)
    {
        if (refName[0] == '$')
            return null;

        IFCNode token = new IFCNode();
        if (refName[0] != '#')
        {
            LogError("Error: expected #");
            return null;
        }
        token.id = int.Parse(refName.Substring(1));

        int idx = System.Array.BinarySearch(nodes, token);
        if (cmd != null && !Utils.StrSame(nodes[idx].cmd, cmd))
            return null;

        return nodes[idx];
    }

    // ( #31= IFCMAPPEDITEM(#30,#14), #36= IFCMAPPEDITEM(#35, #14))
    public string[] ReadArray(string desc)
    {
        int i = 0;
        return ReadArgs(desc, ref i);
    }

    public string[] ReadArgs(string line, ref int i)
    {
        i = Utils.SkipSpace(line, i);
        if (line[i] == '(')
            i++;

        i = Utils.SkipSpace(line, i);

        List<string> args = new List<string>();
        int startIdx;

        int depth = 0;
        bool inQuotes = false;
        while (i < line.Length && line[i] != ')')
        {
            startIdx = i;
            while (startIdx < line.Length &&
                   ((line[startIdx] != ',' && line[startIdx] != ')') || depth > 0) | inQuotes)
            {
                if (line[startIdx] == '(')
                    depth++;
                else
                if (line[startIdx] == ')')
                    depth--;
                else
                if (line[startIdx] == '\'')
                    inQuotes = !inQuotes;

                startIdx++;
            }
            args.Add(line.Substring(i, startIdx - i));

            i = startIdx;
            if (line[i] == ',') i++;

            i = Utils.SkipSpace(line, i);
        }

        return args.ToArray();
    }

    public string StripQuotes(string name)
    {
        // Rhino writes strings quoted, Revit writes them unquoted
        if (name[0] == '\'' && name[name.Length - 1] == '\'')
            name = name.Substring(1, name.Length - 2);
        return name;
    }
}
