/*
 * Holds a target pose for the robot: one ModelPosition per named servo, plus an LED colour with
 * each channel on a 0 to 10 scale. Machine.Move looks positions up by servo name and sends them. A
 * NaN position means no target, and a NaN override means no override. Changes to positions go
 * through ModelPosition.MoveTo, which rejects values outside 0 to 10 and applies each servo's
 * avoid rule against the other positions in the same list.
 */
using System;
using System.Collections.Generic;

namespace ZalreVo
{
    public class Model
    {
        const float SLOW = 0.03F;
        const float FAST = 0.2F;
        const float INSTANT = 0.5F;

        private DateTime LastPositionTime = DateTime.MinValue;

        public List<ModelPosition> ModelPositions = new List<ModelPosition>();

        public LEDColour LED = new LEDColour();
        public string ErrorString = String.Empty;

        /// <summary>
        /// Servos with an empty key get no position. Otherwise positions start as NaN, or at the
        /// servo's rest position when InitToRestPosition is set.
        /// </summary>
        public Model(Machine machine, bool InitToRestPosition)
        {
            try
            {
                foreach (ServoMotor servo in machine.ServoMotors)
                {
                    if (!string.IsNullOrEmpty(servo.Translation.Key))
                    {
                        var pos = new ModelPosition(servo.Translation.Key, servo.RestPosition);
                        this.ModelPositions.Add(pos);
                        if (InitToRestPosition)
                            pos.Position = pos.RestPosition;   
                    }
                }
            }
            catch (Exception Ex)
            {
                this.ErrorString = "Error " + Ex.Message + " initialising model";
            }

        }

        public ModelPosition FindByName(string name)
        {
            // Case-insensitive lookup returning the first match, or null.
            return ModelPositions.Find(x => x.Name.ToUpper() == name.ToUpper());
        }

        /// <summary>
        /// Positions are only updated when a machine is given, because MoveTo needs it to find each
        /// servo's avoid partner. They are applied in list order, so a later avoid check sees
        /// positions already changed in this loop. Overrides are copied as they are, NaN included,
        /// and the LED is copied even when machine is null.
        /// </summary>
        public void SetPositionAndOverrides(Machine machine, Model targetmodel)
        {
            if (machine != null)
            {
                foreach (ModelPosition modelpos in ModelPositions)
                {
                    ModelPosition targetPos = targetmodel.FindByName(modelpos.Name);
                    if (targetPos != null)
                    {
                        modelpos.MoveTo(targetPos.Position, machine, this.ModelPositions);
                        modelpos.AccelerationOverride = targetPos.AccelerationOverride;
                        modelpos.SpeedOverride = targetPos.SpeedOverride;
                    }
                }
            }
            this.LED.R = targetmodel.LED.R;
            this.LED.G = targetmodel.LED.G;
            this.LED.B = targetmodel.LED.B;
        }

        public void ClearOverrides()
        {
            foreach (ModelPosition modelpos in ModelPositions)
            {
                // NaN is the same value a new ModelPosition starts with.
                modelpos.SpeedOverride = Double.NaN;
                modelpos.AccelerationOverride = Double.NaN;
            }
        }
        public void ChangeColourBy(string selected, double target)
        {
            // NaN and unknown channel names are ignored.
            if (!Double.IsNaN(target))
            {
                switch (selected)
                {
                    case "red":
                        this.LED.ChangeBy(target, 0, 0);
                        break;
                    case "green":
                        this.LED.ChangeBy(0, target, 0);
                        break;
                    case "blue":
                        this.LED.ChangeBy(0, 0, target);
                        break;
                }
            }
        }

        public double GetColour(string selected)
        {
            switch (selected)
            {
                case "red":
                    return this.LED.R;
                case "green":
                    return this.LED.G;
                case "blue":
                    return this.LED.B;
            }
            // Unknown channel names read as 0.
            return 0;
        }

        public void SetColour(string selected, double target)
        {
            if (!Double.IsNaN(target))
            {
                switch (selected)
                {
                    case "red":
                        this.LED.R = target;
                        break;
                    case "green":
                        this.LED.G = target;
                        break;
                    case "blue":
                        this.LED.B = target;
                        break;
                }
            }
        }

        /// <summary>
        /// Replaces LED with a new object; unknown names leave it unchanged. Named system colours
        /// are scaled from 0 to 255 down to 0 to 10, so Orange's green of 165 becomes about 6.47.
        /// </summary>
        public void SetColourByName(string colourName)
        {
            switch (colourName)
            {
                case "off":
                    this.LED = new LEDColour(0,0,0);
                    break;
                case "red":
                    this.LED = new LEDColour(10,0,0);
                    break;
                case "green":
                    this.LED = new LEDColour(0,10,0);
                    break;
                case "blue":
                    this.LED = new LEDColour(0,0,10);
                    break;
                case "yellow":
                    this.LED = new LEDColour(System.Drawing.Color.Yellow.R * 10.0 / 255.0, System.Drawing.Color.Yellow.G * 10.0 / 255.0, System.Drawing.Color.Yellow.B * 10.0 / 255.0);
                    break;
                case "orange":
                    this.LED = new LEDColour(System.Drawing.Color.Orange.R * 10.0/ 255.0, System.Drawing.Color.Orange.G * 10.0 / 255.0, System.Drawing.Color.Orange.B * 10.0 / 255.0);
                    break;
                case "purple":
                    this.LED = new LEDColour(System.Drawing.Color.Purple.R * 10.0 / 255.0, System.Drawing.Color.Purple.G * 10.0 / 255.0, System.Drawing.Color.Purple.B * 10.0 / 255.0);
                    break;
                case "white":
                    this.LED = new LEDColour(10,10,10);
                    break;
            }
        }

    }

    public class ModelPosition
    {
        public string Name;
        /// <summary>
        /// NaN until a target is set.
        /// </summary>
        public double Position;
        public double RestPosition;
        public double SpeedOverride = Double.NaN;
        public double AccelerationOverride = Double.NaN;

        public ModelPosition(string name, double restPosition)
        {
            this.Name = name;
            this.Position = Double.NaN;
            this.RestPosition = restPosition;
        }

        /// <summary>
        /// NaN targets and targets outside 0 to 10 are ignored, leaving Position unchanged. If the
        /// servo names an avoid partner, the two positions must add up to at least 10: with the
        /// partner at 7, a target of 2 becomes 3. A partner at NaN makes the sum NaN, so the target
        /// stands.
        /// </summary>
        public void MoveTo(double target, Machine machine, List<ModelPosition> modelPositions)
        {
            if (!Double.IsNaN(target))
            {
                if (target >= 0 && target <= 10)
                {
                    double newTarget = target;
                    ServoMotor servo = machine.FindByName(this.Name);
                    if (servo != null)
                    {
                        if (!string.IsNullOrEmpty(servo.Avoid))
                        {
                            ModelPosition avoidPos = modelPositions.Find(x => x.Name.ToUpper() == servo.Avoid.ToUpper());
                            if (avoidPos != null)
                            {
                                if (avoidPos.Position + newTarget < 10)
                                    newTarget = 10 - avoidPos.Position;

                            }
                        }
                    }
                    this.Position = newTarget;
                }
            }
        }

        /// <summary>
        /// Relative move, except that from a NaN position the delta is used as an absolute target.
        /// A sum outside 0 to 10 is dropped, not clamped: 9 plus 2 leaves the position at 9.
        /// </summary>
        public void ChangeBy(double target, Machine machine, List<ModelPosition> modelPositions)
        {
            if (!Double.IsNaN(target))
            {
                if (Double.IsNaN(this.Position))
                    this.MoveTo(target, machine, modelPositions);
                else
                    this.MoveTo(this.Position + target, machine, modelPositions);                
            }
        }

        public void SetSpeedOverride(double target)
        {
            this.SpeedOverride = target;
        }

        public void SetAccelerationOverride(double target)
        {
            this.AccelerationOverride = target;
        }
    }
}
