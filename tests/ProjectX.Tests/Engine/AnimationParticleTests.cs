/*
 * Builds a small skeleton, its animations and a particle effect from XML written into a temporary
 * folder, loads them through a content manager that hands out no assets, and checks bone
 * positions, attachment mounts, animation frames and particle lifetime. OpenArm writes and opens
 * the shared skeleton, and the animation tests write their files against it. Dispose deletes the
 * folder and reloads the shipped texture definitions, because the particle test replaces the
 * loaded definitions for the whole process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Discord.Particles;
using Discord.SkeletalAnimation;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Xunit;

namespace ProjectX.Tests.Engine
{
    /// <summary>
    /// Hands out no assets, so loaders run without a graphics device.
    /// </summary>
    class NoAssets : ContentManager
    {
        /// <summary>
        /// Every requested asset name, in order, so a test can check which texture a loader asked
        /// for.
        /// </summary>
        public readonly List<string> Asked = new List<string>();

        public NoAssets() : base(new GameServiceContainer()) { }

        /// <summary>
        /// Returns default(T), which is null for reference types such as textures, so no graphics
        /// device is needed and the loaders go on with a null asset.
        /// </summary>
        public override T Load<T>(string assetName)
        {
            Asked.Add(assetName);
            return default(T);
        }
    }

    public class AnimationParticleTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test writes into its own fresh
        /// temporary folder.
        /// </summary>
        readonly string _dir = Directory.CreateTempSubdirectory().FullName;

        public void Dispose()
        {
            Directory.Delete(_dir, true);
            // The game reads the shipped texture definitions, so those loaded here are replaced.
            TextureDefinition.Load(Discord.Utility.GetXMLPath("Content/particles"));
        }

        /// <summary>
        /// Writes text to a file in the test's folder and returns the full path, which the XML
        /// loaders take.
        /// </summary>
        string Write(string name, string text)
        {
            string path = Path.Combine(_dir, name);
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// Attributes every test bone shares, so bones differ only in id, position, layer depth and
        /// bone type.
        /// </summary>
        const string Bone = "rotOffset=\"0\" rot=\"0\" rec=\"0,0,10,10\" Origin=\"5,5\" SegmentLength=\"0\" Locked=\"False\" HasTexture=\"True\"";

        /// <summary>
        /// Root bone 0 at (100,50), shoulder 1 at 10,0 under it, hand 2 at 30,0 under that; the
        /// "gun" attachment mounts on bone 2 and has its own root with a muzzle 20 along x.
        /// </summary>
        Skeleton OpenArm(NoAssets content)
        {
            return xml.OpenSkeleton(content, Write("arm.sk",
                "<skeleton texture=\"Textures/arm\">" +
                "<bone id=\"0\" pos=\"100,50\" " + Bone + " LayerDepth=\"0.5\" BoneType=\"None\">" +
                "  <bone id=\"1\" pos=\"10,0\" " + Bone + " LayerDepth=\"0.4\" BoneType=\"RShoulder\">" +
                "    <bone id=\"2\" pos=\"30,0\" " + Bone + " LayerDepth=\"0.3\" BoneType=\"RightHand\"/>" +
                "  </bone>" +
                "</bone>" +
                "<attachment name=\"gun\"><mount name=\"Hand\" bone=\"2\"/>" +
                "<bone id=\"0\" pos=\"0,0\" " + Bone + " LayerDepth=\"-0.01\" BoneType=\"None\">" +
                "  <bone id=\"1\" pos=\"20,0\" " + Bone + " LayerDepth=\"-0.01\" BoneType=\"Muzzle\"/>" +
                "</bone></attachment>" +
                "</skeleton>"));
        }

        [Fact]
        public void SkeletonLoadsBonesAttachmentsAndMounts()
        {
            var content = new NoAssets();
            Skeleton arm = OpenArm(content);
            // Exactly one asset is asked for: the skeleton's texture attribute.
            Assert.Equal("Textures/arm", Assert.Single(content.Asked));
            Bone hand = arm.RootBone.GetChild(BoneType.RightHand);
            Assert.Equal(new Vector2(130, 50), hand.WorldPosition);
            Assert.Equal(20, hand.SegmentLength, 3);

            Attachment gun = arm.GetAttachment("gun");
            gun.CurrentMountPoint = gun.GetMountPoint("Hand");
            Assert.Same(hand, gun.CurrentMountPoint.AnchorPoint);
            // One update moves the mounted gun onto the hand's world position; its muzzle then
            // sits 20 further along x, 130 + 20 = 150.
            arm.Update(1 / 60f, true);
            Assert.Equal(new Vector2(130, 50), gun.Position);
            Assert.Equal(new Vector2(150, 50), gun.Skeleton1.RootBone.GetChild(BoneType.Muzzle).WorldPosition);
        }

        [Fact]
        public void BonesSaveDefaultsForTheWholeTreeMeasureFromZeroUnderTheRootAndEaseFarBlends()
        {
            Skeleton arm = OpenArm(new NoAssets());
            Bone shoulder = arm.RootBone.GetChild(BoneType.RShoulder);
            Bone hand = arm.RootBone.GetChild(BoneType.RightHand);
            hand.Rotation = 1;
            hand.SegmentLength = 25;
            // Calling SaveDefaults on the root stores the hand's current rotation of 1 as its
            // default.
            arm.RootBone.SaveDefaults(arm.RootBone);
            Assert.Equal(1, hand.DefaultRotation);

            // The root stands at (100,50), but bones under it are placed from zero.
            shoulder.OffsetPosition(new Vector2(0, 20));
            // An offset of (0,20) gives a length of 20 and an angle of atan2(20, 0) = π/2.
            Assert.Equal(20, shoulder.SegmentLength, 3);
            Assert.Equal(MathHelper.PiOver2, shoulder.Rotation, 3);

            // A blend far below the current angle eases 5% of the way, as one far above does.
            shoulder.Rotation = shoulder.DefaultRotation;
            // The default rotation is the XML's 0, so easing 5% toward −1.5 gives 0.05 × −1.5 =
            // −0.075 after one update.
            shoulder.ModifiedBlendedRotation = -1.5f;
            arm.Update(1 / 60f, true);
            Assert.Equal(-0.075f, shoulder.Rotation, 3);
        }

        [Fact]
        public void AnimationMovesItsBonesFiresFrameChangesAndEndsWhenOneShot()
        {
            Skeleton arm = OpenArm(new NoAssets());
            // Two ticks per frame, three frames, one shot: bone 1 turns from 0 to π/2 over 4 ticks
            // from frame 0, then holds π/2 from frame 2.
            Animation raise = xml.OpenAnimation(arm, Write("raise.an",
                "<animation ticksPerFrame=\"2\" frames=\"3\" playType=\"OneShot\">" +
                "<frame index=\"0\"><bone boneID=\"1\" totalTicks=\"4\"><rotation first=\"0\" last=\"1.5707964\"/></bone></frame>" +
                "<frame index=\"2\"><bone boneID=\"1\" totalTicks=\"2\"><rotation first=\"1.5707964\" last=\"1.5707964\"/></bone></frame>" +
                "</animation>"));
            var frames = new List<int>();
            raise.FrameChanged += frames.Add;
            raise.Play();
            // Capped at 8 updates; the loop stops as soon as the one-shot animation goes inactive.
            for (int i = 0; i < 8 && raise.Active; i++)
                arm.Update(1 / 60f, true);

            // Only one frame change, to frame 2, is reported before the animation ends.
            Assert.Equal(new[] { 2 }, frames);
            Assert.False(raise.Active);
            Bone shoulder = arm.RootBone.GetChild(BoneType.RShoulder);
            Assert.Equal(MathHelper.PiOver2, shoulder.Rotation, 3);
            // The root at (100,50) plus the shoulder's 10-unit offset turned a quarter turn gives
            // (100,60).
            Assert.Equal(new Vector2(100, 60), shoulder.WorldPosition);
        }

        [Fact]
        public void ATransitionShorterThanItsFrameHoldsItsLastAngle()
        {
            Skeleton arm = OpenArm(new NoAssets());
            // Each frame lasts 4 ticks, but bone 1's turn to 0.5 lasts only 1 tick, so the
            // remaining ticks must keep it at 0.5.
            Animation raise = xml.OpenAnimation(arm, Write("hold.an",
                "<animation ticksPerFrame=\"4\" frames=\"2\" playType=\"OneShot\">" +
                "<frame index=\"0\"><bone boneID=\"1\" totalTicks=\"1\"><rotation first=\"0\" last=\"0.5\"/></bone></frame>" +
                "</animation>"));
            raise.Play();
            Bone shoulder = arm.RootBone.GetChild(BoneType.RShoulder);
            var angles = new List<float>();
            for (int i = 0; i < 6 && raise.Active; i++)
            {
                arm.Update(1 / 60f, true);
                angles.Add(shoulder.Rotation);
            }
            // The last angle is 0.5, and no tick passes it (the check allows 0.0001 for rounding).
            Assert.Equal(0.5f, angles[angles.Count - 1], 3);
            Assert.All(angles, a => Assert.True(a <= 0.5001f, "angle " + a));
        }

        [Fact]
        public void LoopingAnimationStartsAgainAfterItsLastTick()
        {
            Skeleton arm = OpenArm(new NoAssets());
            // No playType, so the animation loops; one tick per frame across two frames.
            Animation wave = xml.OpenAnimation(arm, Write("wave.an",
                "<animation ticksPerFrame=\"1\" frames=\"2\">" +
                "<frame index=\"0\"><bone boneID=\"1\" totalTicks=\"1\"><rotation first=\"0\" last=\"0.1\"/></bone></frame>" +
                "<frame index=\"1\"><bone boneID=\"1\" totalTicks=\"1\"><rotation first=\"0.1\" last=\"0\"/></bone></frame>" +
                "</animation>"));
            var frames = new List<int>();
            wave.FrameChanged += frames.Add;
            wave.Play();
            for (int i = 0; i < 6; i++)
                arm.Update(1 / 60f, true);
            Assert.True(wave.Active);
            // Six updates report five frame changes, with the index wrapping from 1 back to 0, and
            // the animation stays active.
            Assert.Equal(new[] { 1, 0, 1, 0, 1 }, frames);
        }

        [Fact]
        public void ParticleEffectFromXmlEmitsAgesAndStops()
        {
            // TextureDefinition.Load is given the folder that holds xml/TextureDefinitions.xml;
            // texture1 gets one definition, index 0, at (2,3) sized 4×5.
            Directory.CreateDirectory(Path.Combine(_dir, "xml"));
            Write("xml/TextureDefinitions.xml",
                "<Definitions><texts Texture=\"texture1\"><def Name=\"dot\" X=\"2\" Y=\"3\" W=\"4\" H=\"5\"/></texts></Definitions>");
            TextureDefinition.Load(_dir);
            // The effect reader skips the element right after one it reads unless a line break
            // stands between them, as in the files Save writes.
            string path = Write("Burst.xml", (
                "<ParticleEffect><Name>Burst</Name><Position><X>0</X><Y>0</Y></Position><ParticleSystems>" +
                "<ParticleSystem><Name>s</Name><ParticleCount>5</ParticleCount><TextureName>texture1</TextureName>" +
                "<TextureDef>0</TextureDef><BlendMode>Additive</BlendMode><Duration>0.5</Duration><InitialDelay>0</InitialDelay>" +
                "<ParticlesPerSecond>100</ParticlesPerSecond><DurationMinimum>1</DurationMinimum><DurationMaximum>1</DurationMaximum>" +
                "<VelocityMinimum>60</VelocityMinimum><VelocityMaximum>60</VelocityMaximum>" +
                "<ReleaseAngleMinimum>0</ReleaseAngleMinimum><ReleaseAngleMaximum>0</ReleaseAngleMaximum>" +
                "<OpacityCurve><c>1</c><c>0</c></OpacityCurve>" +
                "</ParticleSystem></ParticleSystems></ParticleEffect>").Replace("><", ">\n<"));
            var content = new NoAssets();
            // Initialize asks the content manager for "particles/" followed by the system's
            // texture name.
            ParticleEffect effect = ParticleEffect.Load(path);
            effect.Initialize(content);
            Assert.Equal("particles/texture1", Assert.Single(content.Asked));
            Assert.True(effect.HasAdditive);

            effect.Reset();
            ParticleSystem system = effect.ParticleSystems[0];
            // TextureDef 0 picks the "dot" definition written above.
            Assert.Equal(new Rectangle(2, 3, 4, 5), system.TextureDefinition.SrcRect);
            // Emission lasts 0.5 s and every particle lives exactly 1 s, so the effect is still
            // active after 0.1 s.
            effect.Update(0.1f);
            Assert.True(effect.Active);
            // After 0.1 + 20 × 0.1 = 2.1 s, past the 0.5 s of emission plus the 1 s particle life,
            // the effect is inactive and no time remains.
            for (int i = 0; i < 20; i++)
                effect.Update(0.1f);
            Assert.False(effect.Active);
            Assert.False(effect.TimeRemains());
            Assert.True(system.TimeRemaining <= 0);
        }
    }
}
