/*
 * Game component that drives controller vibration from a fixed pool of eight timed rumble
 * requests. AddRumble claims the first free slot. Each Update counts every live slot down, turns
 * its remaining-time fraction into left and right motor strengths according to the chosen Shape,
 * and sends them with GamePad.SetVibration. When a slot's time runs out it is freed, and zero is
 * sent so the motors stop.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using System;

namespace ProjectX{
    /// <summary>
    /// One pooled rumble request; TimeLeft counts down from Time, and the ratio TimeLeft/Time
    /// drives every shape.
    /// </summary>
    struct RumbleInstance{
        public bool IsAlive { get; private set; }
        public float LeftMotorAmount;
        public float RightMotorAmount;
        public float TimeLeft;
        public Rumble.Shape Shape { get; private set; }
        public float Time { get; private set; }
        public PlayerIndex playerIndex;

        /// <summary>
        /// Motor strengths are clamped to 0..1, and TimeLeft starts equal to Time, so the remaining
        /// fraction starts at 1.
        /// </summary>
        public void Rumble(PlayerIndex playerIndex, float leftMotorAmount, float rightMotorAmount, float rumbleTime, Rumble.Shape Shape){
            IsAlive = true;
            LeftMotorAmount = MathHelper.Clamp(leftMotorAmount, 0, 1);
            RightMotorAmount = MathHelper.Clamp(rightMotorAmount, 0, 1);
            TimeLeft = rumbleTime;
            Time = rumbleTime;
            this.playerIndex = playerIndex;
            this.Shape = Shape;
        }

        /// <summary>
        /// Clears the slot so AddRumble can reuse it.
        /// </summary>
        public void Kill(){
            IsAlive = false;
            LeftMotorAmount = 0;
            RightMotorAmount = 0;
            TimeLeft = 0;
            Time = 0;
        }
    }

    public class Rumble : GameComponent    {

        //Specifies what shape to use when rumbling
        public enum Shape{
            /// <summary>
            /// Full strength rumble, no fall off
            /// </summary>
            Binary,
            /// <summary>
            /// Ramps up linearly from 0 at the start to full strength at the end.
            /// </summary>
            Linear,
            /// <summary>
            /// rumble will fall off as it approaches 0, Fall off is linearly inverse
            /// </summary>
            LinearInvert,
            /// <summary>
            /// Ramps up with the square of the elapsed fraction; halfway through it gives a quarter
            /// of full strength.
            /// </summary>
            Exponential,
            /// <summary>
            /// rumble will fall off as it approaches 0, Fall off is exponentially inverse
            /// </summary>
            ExponentialInvert,
            /// <summary>
            /// Ramps up from 0 to full along MathHelper.SmoothStep, easing in and out.
            /// </summary>
            SmoothStep,
            /// <summary>
            /// Falls from full to 0 along MathHelper.SmoothStep.
            /// </summary>
            SmoothStepInvert,
            /// <summary>
            /// Rises from 0 to full at the halfway point and back to 0 at the end.
            /// </summary>
            Parabolic
        }

        /// <summary>
        /// Eight fixed slots; when all are alive, new AddRumble requests are dropped without
        /// notice.
        /// </summary>
        RumbleInstance[] rumblePool;

        public Rumble(Game game)
            : base(game){
            rumblePool = new RumbleInstance[8];
            for (int i = 0; i < rumblePool.Length; i++)
                rumblePool[i].Kill();
        }

        public override void Update(GameTime gameTime){
            for (int i = 0; i < rumblePool.Length; ++i){
                if (rumblePool[i].IsAlive){
                    // Clamping keeps TimeLeft within 0..Time, so the fraction used by the shapes
                    // stays in 0..1.
                    rumblePool[i].TimeLeft = MathHelper.Clamp(rumblePool[i].TimeLeft - (float)gameTime.ElapsedGameTime.TotalSeconds, 0, rumblePool[i].Time);


                    Vector2 rumble = ShapeRumble(rumblePool[i]);

                    // On the frame the time runs out, zero replaces the shaped value so the motors
                    // are switched off.
                    if (rumblePool[i].TimeLeft <= 0){
                        rumblePool[i].Kill();
                        rumble = Vector2.Zero;
                    }

                    // Each live slot sets its player's vibration directly, so several slots for
                    // one player are sent one after another in array order within a frame.
                    GamePad.SetVibration(rumblePool[i].playerIndex, rumble.X, rumble.Y);
                }
            }

            
            base.Update(gameTime);
        }


        private Vector2 ShapeRumble(RumbleInstance rumble){
            Vector2 returnValue = Vector2.Zero;

            // Guards the TimeLeft/Time divisions in the shape helpers; a zero-length rumble
            // produces no vibration and is freed on the same Update.
            if (rumble.Time <= 0)
                return returnValue;

            switch (rumble.Shape){
                case Shape.Binary:
                    returnValue = Binary(rumble);
                    break;
                case Shape.Linear:
                    returnValue = Linear(rumble);
                    break;
                case Shape.LinearInvert:
                    returnValue = LinearInvert(rumble);
                    break;
                case Shape.Exponential:
                    returnValue = Exponential(rumble);
                    break;
                case Shape.ExponentialInvert:
                    returnValue = ExponentialInvert(rumble);
                    break;
                case Shape.SmoothStep:
                    returnValue = SmoothStep(rumble);
                    break;
                case Shape.SmoothStepInvert:
                    returnValue = SmoothStepInvert(rumble);
                    break;
                case Shape.Parabolic:
                    returnValue = Parabolic(rumble);
                    break;
                // An unknown shape value leaves the result at zero.
                default:
                    break;
            }
            return returnValue;
        }

        /// <summary>
        /// Defaults to Binary, which holds the given strengths for the whole duration.
        /// </summary>
        public void AddRumble(PlayerIndex playerIndex, float leftMotor, float rightMotor, float time){
            AddRumble(playerIndex, leftMotor, rightMotor, time, Shape.Binary);
        }

        public void AddRumble(PlayerIndex playerIndex, float leftMotor, float rightMotor, float time, Shape shape){
            for(int i = 0; i < rumblePool.Length; ++i){
                if (!rumblePool[i].IsAlive){
                    rumblePool[i].Rumble(playerIndex, leftMotor, rightMotor, time, shape);
                    return;
                }
            }
        }

        private Vector2 Binary(RumbleInstance rumble){
            return new Vector2(rumble.LeftMotorAmount, rumble.RightMotorAmount);
        }

        private Vector2 Linear(RumbleInstance rumble){
            Vector2 returnValue = Vector2.Zero;

            // Example: Time 2 and TimeLeft 1.5 give a factor of 0.25, so a 0.8 motor runs at 0.2.
            returnValue.X = MathHelper.Lerp(0, rumble.LeftMotorAmount, 1 - (rumble.TimeLeft / rumble.Time));
            returnValue.Y = MathHelper.Lerp(0, rumble.RightMotorAmount, 1 - (rumble.TimeLeft / rumble.Time));

            return returnValue;
        }

        private Vector2 LinearInvert(RumbleInstance rumble){
            Vector2 returnValue = Vector2.Zero;

            returnValue.X = MathHelper.Lerp(0, rumble.LeftMotorAmount, rumble.TimeLeft / rumble.Time);
            returnValue.Y = MathHelper.Lerp(0, rumble.RightMotorAmount, rumble.TimeLeft / rumble.Time);

            return returnValue;
        }

        private Vector2 Exponential(RumbleInstance rumble){
            Vector2 returnValue = Vector2.Zero;
            var interp = (float)Math.Pow(1- (rumble.TimeLeft / rumble.Time), 2);
            returnValue.X = MathHelper.Lerp(0, rumble.LeftMotorAmount, interp);
            returnValue.Y = MathHelper.Lerp(0, rumble.RightMotorAmount, interp);

            return returnValue;
        }

        private Vector2 ExponentialInvert(RumbleInstance rumble){
            Vector2 returnValue = Vector2.Zero;
            // Halfway through gives 0.25 of the motor amount, with the steepest drop near the
            // start.
            var interp = (float)Math.Pow((rumble.TimeLeft / rumble.Time), 2);
            returnValue.X = MathHelper.Lerp(0, rumble.LeftMotorAmount, interp);
            returnValue.Y = MathHelper.Lerp(0, rumble.RightMotorAmount, interp);

            return returnValue;
        }

        private Vector2 SmoothStep(RumbleInstance rumble)         {
            Vector2 returnValue = Vector2.Zero;

            returnValue.X = MathHelper.SmoothStep(0, rumble.LeftMotorAmount, 1 - (rumble.TimeLeft / rumble.Time));
            returnValue.Y = MathHelper.SmoothStep(0, rumble.RightMotorAmount, 1 - (rumble.TimeLeft / rumble.Time));

            return returnValue;
        }

        private Vector2 SmoothStepInvert(RumbleInstance rumble){
            Vector2 returnValue = Vector2.Zero;

            returnValue.X = MathHelper.SmoothStep(0, rumble.LeftMotorAmount, rumble.TimeLeft / rumble.Time);
            returnValue.Y = MathHelper.SmoothStep(0, rumble.RightMotorAmount, rumble.TimeLeft / rumble.Time);

            return returnValue;
        }

        private Vector2 Parabolic(RumbleInstance rumble){
            Vector2 returnValue = Vector2.Zero;

            //One sided parabola
            float interpVal = 1-(rumble.TimeLeft / rumble.Time);
            // An elapsed fraction of 0.25 maps to 4*0.25*0.75 = 0.75, and 0.5 maps to the full 1.
            interpVal = 4 * interpVal * (1 - interpVal);

            returnValue.X = MathHelper.Lerp(0, rumble.LeftMotorAmount, interpVal);
            returnValue.Y = MathHelper.Lerp(0, rumble.RightMotorAmount, interpVal);

            return returnValue;
        }

    }
}
