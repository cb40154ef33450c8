/*
 * Builds a WPF 3D model of a head from .3ds part files and poses it from named positions in a
 * Model. CreateSimulationModel loads each part through CreateModelPart, merges that part's meshes
 * into one GeometryModel3D, and uses SetTransformAndName to give it a Transform3DGroup of named
 * rotations; Update and ResetColour later look up those part and rotation names. Update walks the
 * group's children and reads positions by name from the current model to set each rotation angle.
 * It also carries a set of feature points (eyes, bar, lips) through the neck turn and tilt, so
 * that eye, lip and lid rotations pivot on where those features have moved. It ends by moving and
 * recolouring the two eye spot lights in SetEyeColour. The public methods catch exceptions and
 * store them in ErrorMessage and StackTrace instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;
using HelixToolkit.Wpf;
using Microsoft.Win32;
using Newtonsoft.Json;
using Color = System.Windows.Media.Color;
using Point = System.Windows.Point;
using SystemColors = System.Windows.SystemColors;

namespace ZalreVo
{
  /// <summary>
  /// Works on the Model3DGroup and camera given to it and changes them in place rather than
  /// creating its own scene, so the caller's view shows every change directly.
  /// </summary>
  public class Simulation
  {
    private ModelVisual3D myModelVisual3D;
    private Model3DGroup myModel3DGroup;
    /// <summary>
    /// Source of the positions that Update reads by name; Update returns without posing anything
    /// when it is null.
    /// </summary>
    private Model myCurrentModel;
    private Machine myMachine;
    private PerspectiveCamera myPerspectiveCamera;
    /// <summary>
    /// ResetVersion and IsAcrylicPart read the version from this field when they are called, not at
    /// construction.
    /// </summary>
    private Config Config;

    /// <summary>
    /// Names of the rotations a part can carry. SetTransformAndName stores each value's ToString on
    /// its RotateTransform3D and Update parses it back with Enum.TryParse, so a renamed member
    /// changes both ends together; rotations with any other name are skipped.
    /// </summary>
    private enum TransformType { NeckTurn, NeckTilt, EyeHL, EyeVL, EyeHR, EyeVR, Mouth, Lids, TopLip, BottomLip};

    /// <summary>
    /// Hold the message and stack trace of the last exception caught by a public method or by
    /// SetEyeColour; nothing in this class resets them, so they describe the most recent failure.
    /// </summary>
    public string ErrorMessage = string.Empty;
    public string StackTrace = string.Empty;
    /// <summary>
    /// LED colour last applied to the eye spot lights. It starts black to match the colour
    /// SetSimulationLight gives the lights, and SetEyeColour writes a new light colour only when
    /// the model's LED differs from it.
    /// </summary>
    private LEDColour LastEyeColour = new LEDColour(0,0,0);

    /// <summary>
    /// Rest positions of the feature points in model space, before any rotation. The eye centres
    /// match the offsets of the eye parts (x = ±25, y = 160, z = 20), and the light origins sit 40
    /// units further forward on z.
    /// </summary>
    private Point3D simEyeOriginLeft;
    private Point3D simEyeOriginRight;
    private Point3D simEyeLightOriginLeft;
    private Point3D simEyeLightOriginRight;
    /// <summary>
    /// Midpoint between the eye centres; the lids pivot here.
    /// </summary>
    private Point3D simEyeOriginMid;
    /// <summary>
    /// Points 55 units below each eye centre. The unit vector from base to eye is (0, 55, 0) / 55 =
    /// (0, 1, 0) at rest and serves as the horizontal eye-turn axis, so the eye turn follows the
    /// head when it tilts.
    /// </summary>
    private Point3D simEyeBaseLeft;
    private Point3D simEyeBaseRight;

    /// <summary>
    /// Ends of the top bar at y = 105, z = 0, on a line through the neck-tilt centre (0, 105, 0).
    /// Update turns them with the neck but never tilts them, and their direction becomes the tilt
    /// and mouth axis.
    /// </summary>
    private Point3D simBarLeft;
    private Point3D simBarRight;

    /// <summary>
    /// Lip hinge points: each lip pivots on its centre point and turns about the line through its
    /// left and right points.
    /// </summary>
    private Point3D simTopLipLeft;
    private Point3D simTopLipRight;
    private Point3D simTopLipCentre;
    private Point3D simBottomLipLeft;
    private Point3D simBottomLipRight;
    private Point3D simBottomLipCentre;

    /// <summary>
    /// Stores the scene objects, sets the fixed feature points, then builds the camera, parts and
    /// lights. The points must be set before CreateSimulationModel, since SetTransformAndName reads
    /// the eye origins for rotation centres, and SetSimulationLight reads the light origins. Any
    /// exception, such as an unknown colour name or a missing part file, stops the build at that
    /// point and is only recorded in ErrorMessage.
    /// </summary>
    public Simulation(ModelVisual3D modelVisual3D, Model3DGroup model3DGroup, Model currentModel, PerspectiveCamera perspectiveCamera, Config config, Machine machine)
    {
      try
      {
        this.myModelVisual3D = modelVisual3D;
        this.myModel3DGroup = model3DGroup;
        this.myCurrentModel = currentModel;
        this.myPerspectiveCamera = perspectiveCamera;
        this.myMachine = machine;
        this.Config = config;

        simEyeOriginLeft = new Point3D(-25, 160, 20);
        simEyeOriginRight = new Point3D(25, 160, 20);
        simEyeLightOriginLeft = new Point3D(-25, 160, 60);
        simEyeLightOriginRight = new Point3D(25, 160, 60);
        simEyeOriginMid = new Point3D(0, 160, 20);
        simEyeBaseLeft = new Point3D(-25, 105, 20);
        simEyeBaseRight = new Point3D(25, 105, 20);

        simBarLeft = new Point3D(-25, 105, 0);
        simBarRight = new Point3D(25, 105, 0);

        simTopLipLeft = new Point3D(-20, 95, 25);
        simTopLipRight = new Point3D(20, 95, 25);
        simTopLipCentre = new Point3D(0, 95, 25);
        simBottomLipLeft = new Point3D(-20, 93, 25);
        simBottomLipRight = new Point3D(20, 93, 25);
        simBottomLipCentre = new Point3D(0, 93, 25);

        SetSimulationCamera(config);
        CreateSimulationModel(config);
        SetSimulationLight();
      }
      catch (Exception e)
      {
        this.ErrorMessage = e.Message;
        this.StackTrace = e.StackTrace;
      }
    }

    /// <summary>
    /// Poses every part from the current model's positions. Each angle maps a position range of 0
    /// to 10 onto degrees; a name that FindByName cannot find leaves that angle as it was. It only
    /// touches transforms that already exist, so the model must have been built first.
    /// </summary>
    public void Update()
    {
      try
      {
        // Working copies of the feature points, moved through neck turn and then tilt. They
        // persist across the loop over parts, so a part's eye or lip rotation uses the points left
        // by that part's own NeckTurn and NeckTilt entries, which come earlier in its transform
        // list.
        Point3D simEyeLeft = new Point3D(0, 0, 0);
        Point3D simEyeRight = new Point3D(0, 0, 0);
        Point3D simEyeLightLeft = new Point3D(0, 0, 0);
        Point3D simEyeLightRight = new Point3D(0, 0, 0);
        Point3D simEyeMid = new Point3D(0, 0, 0);
        Point3D simEyeBaseLeft = new Point3D(0, 0, 0);
        Point3D simEyeBaseRight = new Point3D(0, 0, 0);

        Point3D simBarLeft = new Point3D(0, 0, 0);
        Point3D simBarRight = new Point3D(0, 0, 0);

        Point3D simTopLipLeft = new Point3D(0, 0, 0);
        Point3D simTopLipRight = new Point3D(0, 0, 0);
        Point3D simTopLipCentre = new Point3D(0, 0, 0);
        Point3D simBottomLipLeft = new Point3D(0, 0, 0);
        Point3D simBottomLipRight = new Point3D(0, 0, 0);
        Point3D simBottomLipCentre = new Point3D(0, 0, 0);

        ModelPosition mp = null;
        // Children are visited in the order CreateSimulationModel added them; the lights fail the
        // GeometryModel3D test and are skipped.
        foreach (Model3D m3d in myModel3DGroup.Children)
        {
          // With no current model the method returns at the first child, before any angle or light
          // is changed.
          if (myCurrentModel == null)
            return;

          if (m3d is GeometryModel3D)
          {
            Transform3DGroup transform3DGroup = m3d.Transform as Transform3DGroup;
            if (transform3DGroup != null)
            {
              // The part name is read from the Transform3DGroup, which SetTransformAndName named
              // the same as the model. The fixed base carries no rotations.
              string gmName = AttachedProperties.GetName(transform3DGroup);
              if (gmName != "base")
              {
                // Transform3DGroup applies its children in list order, so each part's own rotation
                // acts on points already moved by the neck rotations listed before it. That is why
                // the centres and axes below follow the moved feature points instead of the rest
                // ones.
                foreach (Transform3D transform3D in transform3DGroup.Children)
                {
                  RotateTransform3D rotateTransform3D = transform3D as RotateTransform3D;
                  if (rotateTransform3D != null)
                  {
                    AxisAngleRotation3D axisAngleRotation3D = rotateTransform3D.Rotation as AxisAngleRotation3D;
                    if (axisAngleRotation3D != null)
                    {
                      string transformType = AttachedProperties.GetName(rotateTransform3D);
                      TransformType simTransform;

                      if (Enum.TryParse(transformType, out simTransform))
                      {
                        switch (simTransform)
                        {
                          // The angle runs from -45 degrees at position 0 to +45 at position 10.
                          case TransformType.NeckTurn:
                            mp = myCurrentModel.FindByName("HeadTurn");
                            if (mp != null)
                              axisAngleRotation3D.Angle = mp.Position / 10 * 90 - 45;

                            // Every part with a NeckTurn restarts the working points from their
                            // rest positions; `this.` picks the fixed fields where locals share
                            // their names.
                            simEyeLeft = rotateTransform3D.Transform(simEyeOriginLeft);
                            simEyeRight = rotateTransform3D.Transform(simEyeOriginRight);
                            simEyeLightLeft = rotateTransform3D.Transform(simEyeLightOriginLeft);
                            simEyeLightRight = rotateTransform3D.Transform(simEyeLightOriginRight);
                            simEyeMid = rotateTransform3D.Transform(simEyeOriginMid);
                            simEyeBaseLeft = rotateTransform3D.Transform(this.simEyeBaseLeft);
                            simEyeBaseRight = rotateTransform3D.Transform(this.simEyeBaseRight);

                            simBarLeft = rotateTransform3D.Transform(this.simBarLeft);
                            simBarRight = rotateTransform3D.Transform(this.simBarRight);

                            simTopLipLeft = rotateTransform3D.Transform(this.simTopLipLeft);
                            simTopLipRight = rotateTransform3D.Transform(this.simTopLipRight);
                            simTopLipCentre = rotateTransform3D.Transform(this.simTopLipCentre);
                            simBottomLipLeft = rotateTransform3D.Transform(this.simBottomLipLeft);
                            simBottomLipRight = rotateTransform3D.Transform(this.simBottomLipRight);
                            simBottomLipCentre = rotateTransform3D.Transform(this.simBottomLipCentre);

                            break;

                          case TransformType.NeckTilt:
                            // The tilt axis is the direction of the turned bar. At rest it is (-25
                            // - 25, 0, 0) / 50 = (-1, 0, 0); after a turn it swings with the head,
                            // so the nod stays about the head's own left-right line. The bar
                            // points themselves are not tilted here.
                            axisAngleRotation3D.Axis = SimulationVectorFromPoints(simBarLeft, simBarRight);

                            mp = myCurrentModel.FindByName("HeadNod");
                            // The angle runs from -20 degrees at position 0 to +20 at position 10.
                            if (mp != null)
                              axisAngleRotation3D.Angle = mp.Position / 10 * 40 - 20;

                            // The working points are tilted on from their turned values, so this
                            // case relies on a NeckTurn earlier in the same list having set them.
                            simEyeLeft = rotateTransform3D.Transform(simEyeLeft);
                            simEyeRight = rotateTransform3D.Transform(simEyeRight);
                            simEyeLightLeft = rotateTransform3D.Transform(simEyeLightLeft);
                            simEyeLightRight = rotateTransform3D.Transform(simEyeLightRight);
                            simEyeMid = rotateTransform3D.Transform(simEyeMid);
                            simEyeBaseLeft = rotateTransform3D.Transform(simEyeBaseLeft);
                            simEyeBaseRight = rotateTransform3D.Transform(simEyeBaseRight);

                            simTopLipLeft = rotateTransform3D.Transform(simTopLipLeft);
                            simTopLipRight = rotateTransform3D.Transform(simTopLipRight);
                            simTopLipCentre = rotateTransform3D.Transform(simTopLipCentre);
                            simBottomLipLeft = rotateTransform3D.Transform(simBottomLipLeft);
                            simBottomLipRight = rotateTransform3D.Transform(simBottomLipRight);
                            simBottomLipCentre = rotateTransform3D.Transform(simBottomLipCentre);

                            break;

                          case TransformType.EyeHL:
                            // Centre and axis move to the turned and tilted eye centre and its
                            // base line; at rest the axis is (0, 1, 0), as set at creation. The
                            // angle runs from -30 at position 0 to +30 at position 10, and the
                            // right eye reads the same EyeTurn position, so both eyes turn
                            // together.
                            rotateTransform3D.CenterX = simEyeLeft.X;
                            rotateTransform3D.CenterY = simEyeLeft.Y;
                            rotateTransform3D.CenterZ = simEyeLeft.Z;
                            axisAngleRotation3D.Axis = SimulationVectorFromPoints(simEyeLeft, simEyeBaseLeft);

                            mp = myCurrentModel.FindByName("EyeTurn");
                            if (mp != null)
                              axisAngleRotation3D.Angle = mp.Position / 10 * 60 - 30;
                            break;

                          case TransformType.EyeHR:
                            rotateTransform3D.CenterX = simEyeRight.X;
                            rotateTransform3D.CenterY = simEyeRight.Y;
                            rotateTransform3D.CenterZ = simEyeRight.Z;
                            axisAngleRotation3D.Axis = SimulationVectorFromPoints(simEyeRight, simEyeBaseRight);

                            mp = myCurrentModel.FindByName("EyeTurn");
                            if (mp != null)
                              axisAngleRotation3D.Angle = mp.Position / 10 * 60 - 30;
                            break;

                          case TransformType.EyeVL:
                            // Only the centre follows the eye; the axis stays the (1, 0, 0) set at
                            // creation. The position is inverted: 0 gives +30 degrees and 10 gives
                            // -30, with the same mapping on the right eye.
                            rotateTransform3D.CenterX = simEyeLeft.X;
                            rotateTransform3D.CenterY = simEyeLeft.Y;
                            rotateTransform3D.CenterZ = simEyeLeft.Z;

                            mp = myCurrentModel.FindByName("EyeTilt");
                            if (mp != null)
                              axisAngleRotation3D.Angle = (10 - mp.Position) / 10 * 60 - 30;
                            break;

                          case TransformType.EyeVR:
                            rotateTransform3D.CenterX = simEyeRight.X;
                            rotateTransform3D.CenterY = simEyeRight.Y;
                            rotateTransform3D.CenterZ = simEyeRight.Z;

                            mp = myCurrentModel.FindByName("EyeTilt");
                            if (mp != null)
                              axisAngleRotation3D.Angle = (10 - mp.Position) / 10 * 60 - 30;
                            break;

                          case TransformType.Mouth:
                            // Uses MouthOpen when the model has it and falls back to Mouth. The
                            // centre stays at (0, 105, 0) from creation; that point lies on the
                            // neck-turn axis, which leaves it in place, so only the axis has to
                            // follow the turned bar.
                            mp = myCurrentModel.FindByName("MouthOpen");
                            if (mp == null)
                              mp = myCurrentModel.FindByName("Mouth");
                            if (mp != null)
                            {
                              bool reverseAction = false;
                              // Right-to-left bar direction: at rest (25 - -25, 0, 0) / 50 = (1,
                              // 0, 0). With reverseAction false, the else branch gives 0 degrees
                              // at position 0 and 20 at position 10.
                              axisAngleRotation3D.Axis = SimulationVectorFromPoints(simBarRight, simBarLeft);
                              if (reverseAction)
                                axisAngleRotation3D.Angle = (10 - mp.Position) / 10 * 20;
                              else
                                axisAngleRotation3D.Angle = mp.Position / 10 * 20;
                            }

                            break;

                          case TransformType.TopLip:
                            // The pivot moves from the creation centre (0, 105, 0) to the moved
                            // top lip centre and turns about the right-to-left line, (1, 0, 0) at
                            // rest. The position is inverted: 0 gives 70 degrees and 10 gives -20.
                            rotateTransform3D.CenterX = simTopLipCentre.X;
                            rotateTransform3D.CenterY = simTopLipCentre.Y;
                            rotateTransform3D.CenterZ = simTopLipCentre.Z;
                            axisAngleRotation3D.Axis = SimulationVectorFromPoints(simTopLipRight, simTopLipLeft);
                            mp = myCurrentModel.FindByName("TopLip");
                            if (mp != null)
                              axisAngleRotation3D.Angle = (10 - mp.Position) / 10 * 90 - 20;
                            break;

                          case TransformType.BottomLip:
                            // Same pivot rule as the top lip but not inverted: 0 gives -20 degrees
                            // and 10 gives 70. As the position rises, the two lips therefore turn
                            // in opposite senses about the same axis.
                            rotateTransform3D.CenterX = simBottomLipCentre.X;
                            rotateTransform3D.CenterY = simBottomLipCentre.Y;
                            rotateTransform3D.CenterZ = simBottomLipCentre.Z;
                            axisAngleRotation3D.Axis = SimulationVectorFromPoints(simBottomLipRight, simBottomLipLeft);
                            mp = myCurrentModel.FindByName("BottomLip");
                            if (mp != null)
                              axisAngleRotation3D.Angle = mp.Position / 10 * 90 - 20;
                            break;

                          case TransformType.Lids:
                            // Pivots at the moved eye midpoint about the left-minus-right eye
                            // line, (-50, 0, 0) / 50 = (-1, 0, 0) at rest, as at creation. The
                            // angle runs from 0 at LidBlink 0 to 40 at LidBlink 10.
                            rotateTransform3D.CenterX = simEyeMid.X;
                            rotateTransform3D.CenterY = simEyeMid.Y;
                            rotateTransform3D.CenterZ = simEyeMid.Z;
                            axisAngleRotation3D.Axis = SimulationVectorFromPoints(simEyeLeft, simEyeRight);
                            mp = myCurrentModel.FindByName("LidBlink");
                            if (mp != null)
                              axisAngleRotation3D.Angle = mp.Position / 10 * 40;
                            break;
                        }
                      }
                    }
                  }
                }
              }
            }
          }
        }

        // Uses the working points as left by the last part processed, the lids, which are turned
        // and tilted, so the eye lights follow the head.
        SetEyeColour(simEyeLeft, simEyeRight, simEyeLightLeft, simEyeLightRight, myCurrentModel.LED);
      }
      catch (Exception e)
      {
        this.ErrorMessage = e.Message;
        this.StackTrace = e.StackTrace;
      }
    }

    /// <summary>
    /// Recolours the parts built with the model material, and both irises, without rebuilding any
    /// mesh. Names are checked against what SetTransformAndName stored on each GeometryModel3D. An
    /// unknown colour name throws in GetBrushFromColourName before any part changes and is only
    /// recorded in ErrorMessage.
    /// </summary>
    public void ResetColour(string colourName, string eyeColourName)
    {
      try
      {
        Brush brush = GetBrushFromColourName(colourName);
        MaterialGroup irisColour = GetIrisBrush(eyeColourName);

        foreach (Model3D m3d in myModel3DGroup.Children)
        {
          GeometryModel3D gm = m3d as GeometryModel3D;
          if (gm != null)
          {
            string gmName = AttachedProperties.GetName(gm);
            // Which parts count as acrylic depends on Config.ZalrevoVersion. It must match which
            // parts CreateSimulationModel gave the material brush.
            if (IsAcrylicPart(gmName))
              gm.Material = new DiffuseMaterial(brush);

            // A single MaterialGroup is shared by both irises, as in CreateSimulationModel.
            if (gmName == "irisL" || gmName == "irisR") 
              gm.Material = irisColour;
          }
        }
      }
      catch (Exception e)
      {
        this.ErrorMessage = e.Message;
        this.StackTrace = e.StackTrace;
      }
    }

    /// <summary>
    /// Rebuilds all parts from this.Config, so the version built is the one Config holds at the
    /// time of the call. Clearing the group also removes the lights, so they are added again; the
    /// camera is left as it is.
    /// </summary>
    public void ResetVersion(string version)
    {
      try
      {
        this.myModel3DGroup.Children.Clear();
        CreateSimulationModel(this.Config);
        SetSimulationLight();
        // The new eye lights are black, as they are at the start, so the LED colour is applied
        // to them again.
        LastEyeColour = new LEDColour(0, 0, 0);
      }
      catch (Exception e)
      {
        this.ErrorMessage = e.Message;
        this.StackTrace = e.StackTrace;
      }
    }

      /// <summary>
      /// Adds one GeometryModel3D per moving part, each merging one or more .3ds meshes placed by
      /// CreateModelPart. The base comes first and the lids come last, which Update depends on. The
      /// parts drawn with the model material brush must match IsAcrylicPart so that ResetColour
      /// recolours the same set. A version string other than the three named falls into the
      /// non-Version-1 branches and adds no bar.
      /// </summary>
      private void CreateSimulationModel(Config config)
      {
        Brush brush = GetBrushFromColourName(config.MaterialModel);

        GeometryModel3D gModel;
        MeshBuilder meshBuilder;

        SolidColorBrush whiteBrush = new SolidColorBrush(Colors.White);
        SolidColorBrush blackBrush = new SolidColorBrush(Colors.Black);
        SolidColorBrush darkGrayBrush = new SolidColorBrush(Colors.DarkGray);
        SolidColorBrush redBrush = new SolidColorBrush(Colors.Red);
        SolidColorBrush greenBrush = new SolidColorBrush(Colors.Green);
        SolidColorBrush whitesmokeBrush = new SolidColorBrush(Colors.WhiteSmoke);

        // Shoulders and Neck Models
        meshBuilder = new MeshBuilder(false, false);
        // An empty axis list means the part is only recentred and moved. Each vector in a list
        // adds a 90-degree turn about it, in list order.
        CreateModelPart(meshBuilder, "shoulders", new Vector3D(0, 25, 0), new List<Vector3D>() {});
        CreateModelPart(meshBuilder, "necklower", new Vector3D(-29.5, 23.65, 0), new List<Vector3D>(){new Vector3D(1,0,0), new Vector3D(0,0,1)});
        CreateModelPart(meshBuilder, "necklower", new Vector3D(29.5, 23.65, 0), new List<Vector3D>() { new Vector3D(1, 0, 0), new Vector3D(0, 0, 1) });
        CreateModelPart(meshBuilder, "neckplate", new Vector3D(0, 48.8, 0), new List<Vector3D>() { new Vector3D(-1, 0, 0) });
        // The base meshes are merged into one model named "base", which Update skips, so the
        // shoulders and lower neck never move.
        gModel = new GeometryModel3D(meshBuilder.ToMesh(), new DiffuseMaterial(brush));
        SetTransformAndName(gModel, "base", new List<TransformType>() { });
        myModel3DGroup.Children.Add(gModel);

        meshBuilder = new MeshBuilder(false, false);
        CreateModelPart(meshBuilder, "neckupper", new Vector3D(-29.5, 85, 0), new List<Vector3D>() { new Vector3D(1, 0, 0), new Vector3D(0, 0, 1) });
        CreateModelPart(meshBuilder, "neckupper", new Vector3D(29.5, 85, 0), new List<Vector3D>() { new Vector3D(1, 0, 0), new Vector3D(0, 0, 1) });
        CreateModelPart(meshBuilder, "neckplate", new Vector3D(0, 60.5, 0), new List<Vector3D>() { new Vector3D(-1, 0, 0) });
        if (config.ZalrevoVersion == "Version 2.1") CreateModelPart(meshBuilder, "v2back", new Vector3D(0, 72, -21.5), new List<Vector3D>() { new Vector3D(0, 0, 0) });
        gModel = new GeometryModel3D(meshBuilder.ToMesh(), new DiffuseMaterial(brush));
        SetTransformAndName(gModel, "neckupper", new List<TransformType>() { TransformType.NeckTurn });
        myModel3DGroup.Children.Add(gModel);

        // Top Bar Model
        switch (config.ZalrevoVersion)
        {
          case "Version 1":
          case "Version 2":
            meshBuilder = new MeshBuilder(false, false);
            // The bar turns with the neck but is not tilted, matching the bar points that Update
            // uses as the tilt axis.
            CreateModelPart(meshBuilder, "bar", new Vector3D(0, 105, 0), new List<Vector3D>() { new Vector3D(1, 0, 0), new Vector3D(0, 0, 1) });
            gModel = new GeometryModel3D(meshBuilder.ToMesh(), new DiffuseMaterial(whiteBrush));
            SetTransformAndName(gModel, "bar", new List<TransformType>() { TransformType.NeckTurn });
            myModel3DGroup.Children.Add(gModel);
            break;
          case "Version 2.1":
            meshBuilder = new MeshBuilder(false, false);
            CreateModelPart(meshBuilder, "v2bar", new Vector3D(-37.5, 105, 0), new List<Vector3D>() { new Vector3D(1, 0, 0), new Vector3D(0, 0, 1) });
            CreateModelPart(meshBuilder, "v2bar", new Vector3D(37.5, 105, 0), new List<Vector3D>() { new Vector3D(1, 0, 0), new Vector3D(0, 0, 1) });
            gModel = new GeometryModel3D(meshBuilder.ToMesh(), new DiffuseMaterial(brush));
            SetTransformAndName(gModel, "bar", new List<TransformType>() { TransformType.NeckTurn });
            myModel3DGroup.Children.Add(gModel);
            break;
        }

        // Side Cover Models
        meshBuilder = new MeshBuilder(false, false);
        CreateModelPart(meshBuilder, "side", new Vector3D(-46.5, 130, 0), new List<Vector3D>() { new Vector3D(1, 0, 0), new Vector3D(0, 0, 1) });
        CreateModelPart(meshBuilder, "side", new Vector3D(46.5, 130, 0), new List<Vector3D>() { new Vector3D(1, 0, 0), new Vector3D(0, 0, 1) });
        // The jaw is merged into the sides model, so it turns and tilts with the head but has no
        // rotation of its own.
        CreateModelPart(meshBuilder, "jaw", new Vector3D(0, 110, 30), new List<Vector3D>() { new Vector3D(-1, 0, 0) });
        gModel = new GeometryModel3D(meshBuilder.ToMesh(), new DiffuseMaterial(brush));
        SetTransformAndName(gModel, "sides", new List<TransformType>() { TransformType.NeckTurn, TransformType.NeckTilt });
        myModel3DGroup.Children.Add(gModel);

        // Nose Group
        MaterialGroup matDiffSpec = new MaterialGroup();
        matDiffSpec.Children.Add(new DiffuseMaterial(whitesmokeBrush));
        matDiffSpec.Children.Add(new SpecularMaterial(whitesmokeBrush, 85.3333));

        // Nose Model
        meshBuilder = new MeshBuilder(false, false);
        // The nose is turned 90 degrees about -X and then twice by 90 degrees about +Y, 180
        // degrees in all.
        CreateModelPart(meshBuilder, "nose1", new Vector3D(0, 141.5, 31), new List<Vector3D>() { new Vector3D(-1, 0, 0), new Vector3D(0, 1, 0), new Vector3D(0, 1, 0) });
        gModel = new GeometryModel3D(meshBuilder.ToMesh(), matDiffSpec);
        SetTransformAndName(gModel, "nose", new List<TransformType>() { TransformType.NeckTurn, TransformType.NeckTilt });
        myModel3DGroup.Children.Add(gModel);

        // Mouth Model & Toplip & Bottomlip
        if (config.ZalrevoVersion == "Version 1")
        {
          meshBuilder = new MeshBuilder(false, false);
          CreateModelPart(meshBuilder, "mouth4", new Vector3D(0, 104, 54), new List<Vector3D>() {});
          gModel = new GeometryModel3D(meshBuilder.ToMesh(false), new DiffuseMaterial(brush));
          SetTransformAndName(gModel, "mouth", new List<TransformType>() { TransformType.NeckTurn, TransformType.NeckTilt, TransformType.Mouth });
          myModel3DGroup.Children.Add(gModel);
        }
        else
        {
          meshBuilder = new MeshBuilder(false, false);
          // Version 2 lips are white smoke; any other version that reaches this branch gets dark
          // grey.
          Brush mouthBrush = config.ZalrevoVersion == "Version 2" ? whitesmokeBrush : darkGrayBrush;
          CreateModelPart(meshBuilder, "toplip2", new Vector3D(0, 95, 45), new List<Vector3D>() { new Vector3D(1, 0, 0) });
          gModel = new GeometryModel3D(meshBuilder.ToMesh(), new DiffuseMaterial(mouthBrush));
          SetTransformAndName(gModel, "toplip", new List<TransformType>() { TransformType.NeckTurn, TransformType.NeckTilt, TransformType.TopLip });
          myModel3DGroup.Children.Add(gModel);

          meshBuilder = new MeshBuilder(false, false);
          CreateModelPart(meshBuilder, "bottomlip2", new Vector3D(0, 93, 45), new List<Vector3D>() { new Vector3D(1, 0, 0) });
          gModel = new GeometryModel3D(meshBuilder.ToMesh(), new DiffuseMaterial(mouthBrush));
          SetTransformAndName(gModel, "bottomlip", new List<TransformType>() { TransformType.NeckTurn, TransformType.NeckTilt, TransformType.BottomLip });
          myModel3DGroup.Children.Add(gModel);
        }

        // Eye Models
        meshBuilder = new MeshBuilder(false, false);
        // The eye offsets equal simEyeOriginLeft and simEyeOriginRight, so rotation centres set
        // from those points sit at the eye centres.
        CreateModelPart(meshBuilder, "eye", new Vector3D(-25, 160, 20), new List<Vector3D>() { });
        gModel = new GeometryModel3D(meshBuilder.ToMesh(), new DiffuseMaterial(whiteBrush));
        SetTransformAndName(gModel, "eyeL", new List<TransformType>() { TransformType.NeckTurn, TransformType.NeckTilt, TransformType.EyeHL, TransformType.EyeVL });
        myModel3DGroup.Children.Add(gModel);

        meshBuilder = new MeshBuilder(false, false);
        CreateModelPart(meshBuilder, "eye", new Vector3D(25, 160, 20), new List<Vector3D>() { });
        gModel = new GeometryModel3D(meshBuilder.ToMesh(), new DiffuseMaterial(whiteBrush));
        SetTransformAndName(gModel, "eyeR", new List<TransformType>() { TransformType.NeckTurn, TransformType.NeckTilt, TransformType.EyeHR, TransformType.EyeVR });
        myModel3DGroup.Children.Add(gModel);

        // Eyeball Iris Model
        MaterialGroup matEyeIris = GetIrisBrush(config.MaterialEye);

        meshBuilder = new MeshBuilder(false, false);
        // The iris and pupil sit 5 and 9 units in front of the eye centre on z and carry the same
        // rotations as their eye, so the three parts move as one.
        CreateModelPart(meshBuilder, "iris", new Vector3D(-25, 160, 25), new List<Vector3D>() { });
        gModel = new GeometryModel3D(meshBuilder.ToMesh(), matEyeIris);
        SetTransformAndName(gModel, "irisL", new List<TransformType>() { TransformType.NeckTurn, TransformType.NeckTilt, TransformType.EyeHL, TransformType.EyeVL });
        myModel3DGroup.Children.Add(gModel);

        meshBuilder = new MeshBuilder(false, false);
        CreateModelPart(meshBuilder, "iris", new Vector3D(25, 160, 25), new List<Vector3D>() { });
        gModel = new GeometryModel3D(meshBuilder.ToMesh(), matEyeIris);
        SetTransformAndName(gModel, "irisR", new List<TransformType>() { TransformType.NeckTurn, TransformType.NeckTilt, TransformType.EyeHR, TransformType.EyeVR });
        myModel3DGroup.Children.Add(gModel);

        // Eyeball Pupil Model
        MaterialGroup matEyePupil = new MaterialGroup();
        matEyePupil.Children.Add(new DiffuseMaterial(blackBrush));
        matEyePupil.Children.Add(new SpecularMaterial(darkGrayBrush, 85.3333));

        meshBuilder = new MeshBuilder(false, false);
        CreateModelPart(meshBuilder, "pupil", new Vector3D(-25, 160, 29), new List<Vector3D>() { });
        gModel = new GeometryModel3D(meshBuilder.ToMesh(), matEyePupil);
        SetTransformAndName(gModel, "pupilL", new List<TransformType>() { TransformType.NeckTurn, TransformType.NeckTilt, TransformType.EyeHL, TransformType.EyeVL });
        myModel3DGroup.Children.Add(gModel);

        meshBuilder = new MeshBuilder(false, false);
        CreateModelPart(meshBuilder, "pupil", new Vector3D(25, 160, 29), new List<Vector3D>() { });
        gModel = new GeometryModel3D(meshBuilder.ToMesh(), matEyePupil);
        SetTransformAndName(gModel, "pupilR", new List<TransformType>() { TransformType.NeckTurn, TransformType.NeckTilt, TransformType.EyeHR, TransformType.EyeVR });
        myModel3DGroup.Children.Add(gModel);

        // Eyelids Model
        meshBuilder = new MeshBuilder(false, false);
        // Version 1 lids use a fixed white material. Later versions use the model material under
        // the name "lids2", which IsAcrylicPart counts as acrylic.
        if (config.ZalrevoVersion == "Version 1")
        {
          CreateModelPart(meshBuilder, "lids", new Vector3D(0, 160, 29), new List<Vector3D>() { new Vector3D(-1, 0, 0) });
          gModel = new GeometryModel3D(meshBuilder.ToMesh(), new DiffuseMaterial(whiteBrush));
          SetTransformAndName(gModel, "lids", new List<TransformType>() { TransformType.NeckTurn, TransformType.NeckTilt, TransformType.Lids });
        }
        else
        {
          CreateModelPart(meshBuilder, "lids2", new Vector3D(0, 167.25, 27.25), new List<Vector3D>() { });
          gModel = new GeometryModel3D(meshBuilder.ToMesh(), new DiffuseMaterial(brush));
          SetTransformAndName(gModel, "lids2", new List<TransformType>() { TransformType.NeckTurn, TransformType.NeckTilt, TransformType.Lids });
        }

        // Added last, so Update's loop ends on this part and the lids' turned and tilted points
        // are the ones passed to SetEyeColour.
        myModel3DGroup.Children.Add(gModel);
      }
      /// <summary>
      /// Maps a material name to a new SolidColorBrush. The two acrylic names get partly
      /// transparent colours (alpha 192 for blue, 64 for silver); the others are opaque. Any other
      /// name, including null, throws ApplicationException.
      /// </summary>
      private Brush GetBrushFromColourName(string colourName)
      {
        Color brushColor = new Color();

        switch (colourName)
        {
          case "Blue Acrylic":
            brushColor.A = 192;
            brushColor.R = Colors.Blue.R;
            brushColor.G = Colors.Blue.G;
            brushColor.B = Colors.Blue.B;
            break;
          case "Transparent Acrylic":
            brushColor.A = 64;
            brushColor.R = Colors.Silver.R;
            brushColor.G = Colors.Silver.G;
            brushColor.B = Colors.Silver.B;
            break;
          case "Wood":
            brushColor = Colors.BurlyWood;
            break;
          case "Orange":
            brushColor = Color.FromRgb(247, 112, 44);
            break;
          case "Green":
            brushColor = Colors.Green;
            break;
          case "Blue":
            brushColor = Colors.LightSteelBlue;
            break;
          case "Light Brown":
            brushColor = Colors.Goldenrod;
            break;
          case "Dark Brown":
            brushColor = Colors.SaddleBrown;
            break;
          default: throw new ApplicationException("Unknown Colour: " + colourName);
        }
        return new SolidColorBrush(brushColor);
      }
      /// <summary>
      /// Names both the model and its Transform3DGroup with partName, since ResetColour reads the
      /// name from the model and Update reads it from the group. Each rotation starts at angle 0
      /// with a rest centre and axis; Update later sets the angles and, for most types, moves the
      /// centre and axis. The list order is the order in which the rotations are applied.
      /// </summary>
      private void SetTransformAndName(GeometryModel3D gm, string partName, List<TransformType> transforms)
      {
        AttachedProperties.SetName(gm, partName);
        Transform3DGroup t3DGroup = new Transform3DGroup();
        AttachedProperties.SetName(t3DGroup, partName);
        foreach (TransformType transform in transforms)
        {
          RotateTransform3D rotateTransform3D = new RotateTransform3D();
          AxisAngleRotation3D axisAngleRotation3D = new AxisAngleRotation3D();
          rotateTransform3D.Rotation = axisAngleRotation3D;
          AttachedProperties.SetName(rotateTransform3D, transform.ToString());
          switch (transform)
          {
            // Neck and mouth rotations share the centre (0, 105, 0), the middle of the top bar.
            case TransformType.NeckTurn:
              rotateTransform3D.CenterX = 0;
              rotateTransform3D.CenterY = 105;
              rotateTransform3D.CenterZ = 0;
              axisAngleRotation3D.Axis = new Vector3D(0, 1, 0);
              axisAngleRotation3D.Angle = 0;
              t3DGroup.Children.Add(rotateTransform3D);
              break;
            case TransformType.NeckTilt:
              rotateTransform3D.CenterX = 0;
              rotateTransform3D.CenterY = 105;
              rotateTransform3D.CenterZ = 0;
              axisAngleRotation3D.Axis = new Vector3D(1, 0, 0);
              axisAngleRotation3D.Angle = 0;
              t3DGroup.Children.Add(rotateTransform3D);
              break;
            case TransformType.EyeHL:
              rotateTransform3D.CenterX = simEyeOriginLeft.X;
              rotateTransform3D.CenterY = simEyeOriginLeft.Y;
              rotateTransform3D.CenterZ = simEyeOriginLeft.Z;
              axisAngleRotation3D.Axis = new Vector3D(0, 1, 0);
              axisAngleRotation3D.Angle = 0;
              t3DGroup.Children.Add(rotateTransform3D);
              break;
            case TransformType.EyeHR:
              rotateTransform3D.CenterX = simEyeOriginRight.X;
              rotateTransform3D.CenterY = simEyeOriginRight.Y;
              rotateTransform3D.CenterZ = simEyeOriginRight.Z;
              axisAngleRotation3D.Axis = new Vector3D(0, 1, 0);
              axisAngleRotation3D.Angle = 0;
              t3DGroup.Children.Add(rotateTransform3D);
              break;
            case TransformType.EyeVL:
              rotateTransform3D.CenterX = simEyeOriginLeft.X;
              rotateTransform3D.CenterY = simEyeOriginLeft.Y;
              rotateTransform3D.CenterZ = simEyeOriginLeft.Z;
              axisAngleRotation3D.Axis = new Vector3D(1, 0, 0);
              axisAngleRotation3D.Angle = 0;
              t3DGroup.Children.Add(rotateTransform3D);
              break;
            case TransformType.EyeVR:
              rotateTransform3D.CenterX = simEyeOriginRight.X;
              rotateTransform3D.CenterY = simEyeOriginRight.Y;
              rotateTransform3D.CenterZ = simEyeOriginRight.Z;
              axisAngleRotation3D.Axis = new Vector3D(1, 0, 0);
              axisAngleRotation3D.Angle = 0;
              t3DGroup.Children.Add(rotateTransform3D);
              break;
            case TransformType.Mouth:
              rotateTransform3D.CenterX = 0;
              rotateTransform3D.CenterY = 105;
              rotateTransform3D.CenterZ = 0;
              axisAngleRotation3D.Axis = new Vector3D(1, 0, 0);
              axisAngleRotation3D.Angle = 0;
              t3DGroup.Children.Add(rotateTransform3D);
              break;
            // Lip centres start here and are moved to the lip centre points on the first Update.
            case TransformType.TopLip:
              rotateTransform3D.CenterX = 0;
              rotateTransform3D.CenterY = 105;
              rotateTransform3D.CenterZ = 0;
              axisAngleRotation3D.Axis = new Vector3D(1, 0, 0);
              axisAngleRotation3D.Angle = 0;
              t3DGroup.Children.Add(rotateTransform3D);
              break;
            case TransformType.BottomLip:
              rotateTransform3D.CenterX = 0;
              rotateTransform3D.CenterY = 105;
              rotateTransform3D.CenterZ = 0;
              axisAngleRotation3D.Axis = new Vector3D(1, 0, 0);
              axisAngleRotation3D.Angle = 0;
              t3DGroup.Children.Add(rotateTransform3D);
              break;
            case TransformType.Lids:
              rotateTransform3D.CenterX = simEyeOriginMid.X;
              rotateTransform3D.CenterY = simEyeOriginMid.Y;
              rotateTransform3D.CenterZ = simEyeOriginMid.Z;
              axisAngleRotation3D.Axis = new Vector3D(-1, 0, 0);
              axisAngleRotation3D.Angle = 0;
              t3DGroup.Children.Add(rotateTransform3D);
              break;
          }
        }
        gm.Transform = t3DGroup;
      }
      /// <summary>
      /// Adds a fixed directional light and two named spot lights at the eye light origins, aimed
      /// down -z toward the eyes with 35-degree cones. The spot lights start black, so they give no
      /// light until SetEyeColour applies an LED colour; SetEyeColour tells them apart by name.
      /// </summary>
      private void SetSimulationLight()
      {
        var directionalLight = new DirectionalLight(Colors.WhiteSmoke, new Vector3D(-0.61, 0.35, -0.61));
        myModel3DGroup.Children.Add(directionalLight);

        var leftEyeSpotLight = new SpotLight(Colors.Black, simEyeLightOriginLeft, new Vector3D(0, 0, -1), 35, 35);
        AttachedProperties.SetName(leftEyeSpotLight, "eyelightL");
        myModel3DGroup.Children.Add(leftEyeSpotLight);

        var rightEyeSpotLight = new SpotLight(Colors.Black, simEyeLightOriginRight, new Vector3D(0, 0, -1), 35, 35);
        AttachedProperties.SetName(rightEyeSpotLight, "eyelightR");
        myModel3DGroup.Children.Add(rightEyeSpotLight);
      }
      /// <summary>
      /// Loads Models\&lt;name&gt;.3ds beside the application and moves its meshes so the centre of
      /// their combined bounding box is at the origin. It then turns them 90 degrees about each
      /// axis in order, shifts them by offset and appends them to mb. Mesh positions are rewritten
      /// in place before appending. Any failure, including a missing file, is rethrown as
      /// ApplicationException naming the file.
      /// </summary>
      private void CreateModelPart(MeshBuilder mb, string name, Vector3D offset, List<Vector3D> axes)
      {
        string apPath = UtilsHelper.GetApplicationPath();
        string objectFile = apPath + @"\Models\" + name + ".3ds";

        try
        {
          ModelImporter mi = new ModelImporter();

          Model3DGroup group = mi.Load(objectFile);
          Vector3D vMin = new Vector3D();
          Vector3D vMax = new Vector3D();
          int n = 0;
          for (int i = 0; i < group.Children.Count; i++)
          {
            GeometryModel3D gm = group.Children[i] as GeometryModel3D;
            MeshGeometry3D mgm = (MeshGeometry3D)gm.Geometry;
            // Meshes with zero depth on z are left out of the bounding box but are still moved and
            // appended below. If every mesh is flat, the box stays at zero and no recentring
            // happens.
            if (mgm.Bounds.SizeZ == 0)
              continue;
            // The first counted mesh sets the box; later meshes widen it.
            if (n++ == 0)
            {
              vMin = new Vector3D(mgm.Bounds.X, mgm.Bounds.Y, mgm.Bounds.Z);
              vMax = new Vector3D(mgm.Bounds.X + mgm.Bounds.SizeX, mgm.Bounds.Y + mgm.Bounds.SizeY, mgm.Bounds.Z + mgm.Bounds.SizeZ);
            }
            else
            {
              if (mgm.Bounds.X < vMin.X)
                vMin.X = mgm.Bounds.X;
              if (mgm.Bounds.Y < vMin.Y)
                vMin.Y = mgm.Bounds.Y;
              if (mgm.Bounds.Z < vMin.Z)
                vMin.Z = mgm.Bounds.Z;
              if (mgm.Bounds.X + mgm.Bounds.SizeX > vMax.X)
                vMax.X = mgm.Bounds.X + mgm.Bounds.SizeX;
              if (mgm.Bounds.Y + mgm.Bounds.SizeY > vMax.Y)
                vMax.Y = mgm.Bounds.Y + mgm.Bounds.SizeY;
              if (mgm.Bounds.Z + mgm.Bounds.SizeZ > vMax.Z)
                vMax.Z = mgm.Bounds.Z + mgm.Bounds.SizeZ;
            }
          }

          foreach (Model3D m in group.Children)
          {
            GeometryModel3D gm = m as GeometryModel3D;
            MeshGeometry3D mg = (MeshGeometry3D)gm.Geometry;
            for (int j = 0; j < mg.Positions.Count; j++)
            {
              Point3D v = new Point3D(mg.Positions[j].X, mg.Positions[j].Y, mg.Positions[j].Z);
              // Recentres on the middle of the box. For example, a box from (0, 0, 0) to (10, 4,
              // 2) moves every point by (-5, -2, -1).
              v.Offset(-(vMin.X + vMax.X) / 2, -(vMin.Y + vMax.Y) / 2, -(vMin.Z + vMax.Z) / 2);
              foreach(Vector3D axis in axes)
              {
                // Each turn is 90 degrees about an axis through the origin, so the order of the
                // axes matters; two equal axes give 180 degrees.
                AxisAngleRotation3D a = new AxisAngleRotation3D(axis, 90);
                RotateTransform3D r = new RotateTransform3D(a);
                v = r.Transform(v);
              }

              v.Offset(offset.X, offset.Y, offset.Z);

              mg.Positions[j] = v;
            }
            if (mg != null)
              mb.Append(mg);
          }
        }
        catch (Exception e)
        {
          throw new ApplicationException("Error " + e.Message + "Creating Model Part for: " + objectFile);
        }
      }
      /// <summary>
      /// Camera position, look direction and field of view come from Config. Only the constructor
      /// calls this, so ResetVersion keeps the current camera.
      /// </summary>
      private void SetSimulationCamera(Config config)
      {
        myPerspectiveCamera.Position = new Point3D(config.CameraX, config.CameraY, config.CameraZ);
        myPerspectiveCamera.LookDirection = new Vector3D(config.LookX, config.LookY, config.LookZ);
        myPerspectiveCamera.FieldOfView = config.CameraFieldOfView;
      }
      /// <summary>
      /// Returns the unit vector pointing from b to a. For example, a = (0, 160, 20) and b = (0,
      /// 105, 20) give (0, 55, 0) / 55 = (0, 1, 0). Equal points give the zero vector instead of
      /// dividing by zero.
      /// </summary>
      private Vector3D SimulationVectorFromPoints(Point3D a, Point3D b)
      {
        double dx = a.X - b.X;
        double dy = a.Y - b.Y;
        double dz = a.Z - b.Z;

        double length = Math.Sqrt(dx * dx + dy * dy + dz * dz);

        if (length == 0)
          return new Vector3D(0, 0, 0);

        return new Vector3D(dx / length, dy / length, dz / length);
      }
      /// <summary>
      /// The diffuse and specular layers both use the named colour, with specular power 85.3333 as
      /// for the nose and pupils. An unknown name throws from GetBrushFromColourName.
      /// </summary>
      private MaterialGroup GetIrisBrush(string eyeColourName)
      {
        Brush irisBrush = GetBrushFromColourName(eyeColourName);
        MaterialGroup irisColour = new MaterialGroup()
        {
          Children = { new DiffuseMaterial(irisBrush), new SpecularMaterial(irisBrush, 85.3333) }
        };
        return irisColour;
      }
      /// <summary>
      /// Builds a diffuse layer in the named colour with a dark grey specular highlight of power
      /// 85.3333.
      /// </summary>
      private MaterialGroup GetAcrylicBrush(string colourName)
      {
      SolidColorBrush darkGrayBrush = new SolidColorBrush(Colors.DarkGray);
      Brush brush = GetBrushFromColourName(colourName);
        MaterialGroup acrylicColour = new MaterialGroup()
        {
          Children = { new DiffuseMaterial(brush), new SpecularMaterial(darkGrayBrush, 85.3333) }
        };
        return acrylicColour;
      }
      /// <summary>
      /// Moves both eye spot lights to the turned and tilted light origins and aims each one from
      /// its light toward its eye; at rest, eye minus light is (0, 0, -40), giving direction (0, 0,
      /// -1). Position and direction are set on every call, but colour only when the LED value
      /// differs from LastEyeColour. LastEyeColour is then updated by Copy, so a later call with
      /// the same LED leaves the colour alone.
      /// </summary>
      private void SetEyeColour(Point3D eyeLeft, Point3D eyeRight, Point3D eyeLightLeft, Point3D eyeLightRight, LEDColour eyeColour)
      {
        try
        {
          Color clr = Colors.White;
          bool ledChanged = eyeColour.Different(LastEyeColour);
          if (ledChanged)
            clr = eyeColour.GetColor();
          foreach (Model3D m3d in myModel3DGroup.Children)
          {
            SpotLight g = m3d as SpotLight;
            if (g != null)
            {
              string gName = AttachedProperties.GetName(g);
              // Any spot light not named eyelightL is treated as the right light.
              if (gName == "eyelightL")
              {
                g.Position = eyeLightLeft;
                g.Direction = SimulationVectorFromPoints(eyeLeft, eyeLightLeft);
              }
              else
              {
                g.Position = eyeLightRight;
                g.Direction = SimulationVectorFromPoints(eyeRight, eyeLightRight);
              }
              if (ledChanged)
                g.Color = clr;
            }
          }
          if (ledChanged)
            LastEyeColour.Copy(eyeColour);
        }
        catch (Exception e)
        {
          this.ErrorMessage = e.Message;
          this.StackTrace = e.StackTrace;
        }
      }
    /// <summary>
    /// Lists the parts that CreateSimulationModel draws in the model material for the configured
    /// version: the base, upper neck and sides always; the single mouth only in Version 1; lids2 in
    /// every other version; and the bar only in Version 2.1, where it is built with the model brush
    /// instead of white.
    /// </summary>
    private bool IsAcrylicPart(string gmName)
    {
      switch (gmName)
      {
        case "base":
        case "neckupper":
        case "sides":
          return true;
        case "mouth":
          return Config.ZalrevoVersion == "Version 1";
        case "lids2":
          return Config.ZalrevoVersion != "Version 1";
        case "bar":
          return Config.ZalrevoVersion == "Version 2.1";
        default:
          return false;
      }
    }

  }
}
