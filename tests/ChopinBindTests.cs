/*
 * Checks what require exposes to Lua: a class marked CpLuaClass and the Unity wrappers for game
 * objects, transforms, colliders, input, touches, time, screen, prefs, scenes and vectors. Each
 * test sets Unity state from C#, then gives a Lua chunk to Run, so a failed Lua assert fails the
 * test with Lua's message. Some chunks define globals that the test then calls through
 * CallLuaFunction, carrying C# objects into Lua and back.
 */
using SELLEVIK.Chopin.Script;
using UnityEngine;
using Xunit;

namespace Games.Tests
{
    // Bound by its type's full name: its attribute gives none.
    [CpLuaClass]
    public class LuaCounter
    {
        public static int Twice(int n) { return n * 2; }

        /// <summary>
        /// The ignore attribute keeps this method out of the module, so the first test expects
        /// Counter.Hidden to be nil.
        /// </summary>
        [CpLuaIgnoreBind]
        public static void Hidden() { }
    }

    /// <summary>
    /// The handlers are private and each stores its argument in a public field, so C# can check
    /// that every SendMessage call from Lua reached its handler with Lua's value.
    /// </summary>
    public class Receiver : MonoBehaviour
    {
        public string text_;
        public int count_;
        public float value_;

        private void OnText(string text) { text_ = text; }
        private void OnCount(int count) { count_ = count; }
        private void OnValue(float value) { value_ = value; }
    }

    public class ChopinBindTests
    {
        /// <summary>
        /// near allows 1e-3 for float rounding. Lua passes on every result only of a call given as
        /// the last argument, so callers of at give the expected numbers first and the getter last,
        /// as in at(12, 1, 0, hand:GetPositionWorld()), which works because near is symmetric.
        /// </summary>
        private const string kHelpers =
            "local function near(a, b) return math.abs(a - b) < 1e-3 end\n" +
            "local function at(x, y, z, ex, ey, ez) return near(x, ex) and near(y, ey) and near(z, ez) end\n";

        /// <summary>
        /// Prefixes the helpers and writes the chunk to a temporary file; a failed assert makes
        /// DoFile return false, and LastErrorMessage becomes the xUnit failure text. The returned
        /// state keeps the chunk's globals, such as pass or owner.
        /// </summary>
        private static CpLua Run(string code)
        {
            CpLua lua = CpLua.Create();
            Assert.True(lua.DoFile(ChopinCoreTests.Script(kHelpers + code), null), lua.LastErrorMessage);
            return lua;
        }

        [Fact]
        public void Require_BindsMethodsAndAccessors()
        {
            CpLua lua = Run(@"
                local Counter = require 'Games.Tests.LuaCounter'
                assert(Counter.Twice(21) == 42 and Counter.Hidden == nil)
                local Touch = require 'UnityTouch'
                assert(Touch.GetPhase and Touch.set_Phase == nil)
                local Vector3 = require 'Vector3'
                assert(Vector3.CreateFromXYZ(1, 2, 3):get_OriginalVector3() ~= nil)
                local Unity = require 'Unity'
                assert(select('#', Unity.GetScreenSize()) == 2)
                function pass(v) return v, v:GetY() end");

            // pass hands back its argument and that vector's Y: the wrapper returns as the very
            // same object, while the float Y of 2 arrives as the double 2.0, as Lua numbers reach
            // C# as doubles.
            CpLuaVector3 vector = CpLuaVector3.CreateFromXYZ(1, 2, 3);
            object[] rets = new object[2];
            Assert.True(lua.CallLuaFunction("pass", rets, new object[] { vector }), lua.LastErrorMessage);
            Assert.Same(vector, rets[0]);
            Assert.Equal(2.0, rets[1]);
        }

        [Fact]
        public void GameObject_CreatesFindsAndDestroys()
        {
            GameObject enemy = new GameObject("EnemyPrefab");
            new GameObject("Cannon").AddComponent<Receiver>();
            Resources.Add("Prefabs/Enemy", enemy);
            Receiver receiver = GameObject.Find("Cannon").GetComponent<Receiver>();
            // A leading slash limits Find to root objects, so '/Ball' is nil once Ball has a
            // parent; copies and prefab instances get the '(Clone)' suffix, which Copy keeps when
            // given an empty name; a deactivated object is no longer found; destroying the copy
            // takes its child with it; SendMessage to a missing method must not raise, or DoFile
            // would fail.
            CpLua lua = Run(@"
                local GO = require 'UnityGameObject'
                local base = GO.Create('Base')
                base:set_Tag('Team')
                local ball = GO.CreatePrimitive('Ball', 0)
                ball:set_Parent(base)
                ball:set_Tag('Team')
                assert(GO.Find('Base/Ball'):get_Name() == 'Ball' and GO.Find('/Ball') == nil)
                assert(GO.FindWithTag('Team'):get_Name() == 'Base' and #GO.FindWithTagAll('Team') == 2)
                assert(base:GetChild('Ball'):get_Parent():get_Name() == 'Base' and #base:GetChildAll() == 1)

                local copy = GO.Copy(base:get_OriginalGameObject(), '')
                assert(copy:get_Name() == 'Base(Clone)' and copy:GetChild('Ball') ~= nil)
                assert(GO.CreateFromResources('Prefabs/Enemy'):get_Name() == 'EnemyPrefab(Clone)')
                assert(GO.CreateFromResources('Prefabs/None') == nil)

                ball:set_Active(false)
                assert(not ball:get_Active() and GO.Find('Base/Ball') == nil)
                copy:Destroy()
                assert(GO.Find('Base(Clone)') == nil and GO.Find('Base(Clone)/Ball') == nil)
                base:DestroyImmediate()
                assert(GO.Find('Base') == nil)

                local cannon = GO.Find('Cannon')
                cannon:SendMessage('OnText', 'fire')
                cannon:SendMessageInt('OnCount', 3)
                cannon:SendMessageFloat('OnValue', 0.5)
                cannon:SendMessage('NoSuchMethod', 1)
                function owner(behaviour) return GO.GetGameObject(behaviour):get_Name() end");

            Assert.Equal("fire", receiver.text_);
            Assert.Equal(3, receiver.count_);
            Assert.Equal(0.5f, receiver.value_);
            object[] rets = new object[1];
            // The Receiver itself goes in; owner hands it to GetGameObject and returns the name of
            // the object it sits on.
            Assert.True(lua.CallLuaFunction("owner", rets, new object[] { receiver }), lua.LastErrorMessage);
            Assert.Equal("Cannon", rets[0]);
        }

        /// <summary>
        /// set_Parent keeps world placement: Hand, made at the origin under Arm at (10, 0, 0) with
        /// scale 2, gets local position (0 - 10) / 2 = -5 and scale 0.5, and local x 1 puts it at
        /// world x 12. Turning Arm 90 degrees about y carries the scaled offset (2, 1, 0) to (0, 1,
        /// -2); MoveLocal then goes one world unit, unscaled by Arm, along Hand's turned x axis to
        /// (10, 1, -3).
        /// </summary>
        [Fact]
        public void GameObject_MovesRotatesAndScales()
        {
            // RotateAxisWorld turns about (0, 2, 0) as about a unit y axis, undoing RotateWorld;
            // SetAngleLocal(-90, 0, 0) reads back as 270, as Unity's Euler angles run from 0 to
            // 360. Scaling adds to the local scale, 0.5 + 0.5 = 1 in x, doubled by Arm to 2.
            // MoveTarget steps 2 units straight toward Target although Mover faces along x.
            Run(@"
                local GO = require 'UnityGameObject'
                local root = GO.Create('Arm')
                root:SetPositionWorld(10, 0, 0)
                root:SetScale(2, 2, 2)
                local hand = GO.Create('Hand')
                hand:set_Parent(root)
                assert(at(-5, 0, 0, hand:GetPositionLocal()) and at(0.5, 0.5, 0.5, hand:GetScaleLocal()))
                hand:SetPositionLocal(1, 0, 0)
                hand:MoveWorld(0, 1, 0)
                assert(at(12, 1, 0, hand:GetPositionWorld()))
                root:SetAngleWorld(0, 90, 0)
                assert(at(10, 1, -2, hand:GetPositionWorld()))
                hand:MoveLocal(1, 0, 0)
                assert(at(10, 1, -3, hand:GetPositionWorld()) and at(1, 1, 1, hand:GetScaleWorld()))

                assert(at(0, 90, 0, hand:GetAngleWorld()) and at(0, 0, 0, hand:GetAngleLocal()))
                hand:RotateLocal(0, 0, 90)
                assert(at(0, 90, 90, hand:GetAngleWorld()) and at(0, 0, 90, hand:GetAngleLocal()))
                hand:RotateWorld(0, 90, 0)
                assert(at(0, 180, 90, hand:GetAngleWorld()))
                hand:RotateAxisWorld(0, 2, 0, -90)
                hand:RotateAxisLocal(0, 0, 1, -90)
                assert(at(0, 90, 0, hand:GetAngleWorld()))
                hand:SetAngleLocal(-90, 0, 0)
                assert(at(270, 0, 0, hand:GetAngleLocal()) and at(270, 90, 0, hand:GetAngleWorld()))
                hand:SetAngleAxisWorld(1, 0, 0, 30)
                assert(at(30, 0, 0, hand:GetAngleWorld()))
                hand:SetAngleAxisLocal(2, 0, 0, 30)
                assert(at(30, 0, 0, hand:GetAngleLocal()))

                hand:Scaling(0.5, 0, 0)
                assert(at(1, 0.5, 0.5, hand:GetScaleLocal()) and at(2, 1, 1, hand:GetScaleWorld()))
                hand:ResetTransformLocal()
                assert(at(10, 0, 0, hand:GetPositionWorld()) and at(0, 90, 0, hand:GetAngleWorld()) and at(1, 1, 1, hand:GetScaleLocal()))

                local target = GO.Create('Target')
                target:SetPositionWorld(0, 0, 10)
                local mover = GO.Create('Mover')
                mover:SetAngleAxisLocal(0, 1, 0, 90)
                assert(at(0, 90, 0, mover:GetAngleWorld()))
                mover:MoveTarget(target, 2)
                assert(at(0, 0, 2, mover:GetPositionWorld()))
                mover:SetScale(2, 2, 2)
                mover:ResetTransformWorld()
                assert(at(0, 0, 0, mover:GetPositionWorld()) and at(0, 0, 0, mover:GetAngleWorld()) and at(1, 1, 1, mover:GetScaleWorld()))");
        }

        [Fact]
        public void GameObject_SetsItsColliders()
        {
            GameObject panel = new GameObject("Panel");
            BoxCollider2D box = panel.AddComponent<BoxCollider2D>();
            // SetBoxColliderBounds takes the centre first and the size second, as the asserts
            // below show. The point (1.5, -1.5) falls inside the panel only once its box is 4 by 4
            // about the origin, spanning -2 to 2; disabling the collider stops OverlapPoint from
            // reporting it.
            Run(@"
                local GO = require 'UnityGameObject'
                local Vector2 = require 'Vector2'
                local Vector3 = require 'Vector3'
                local cube = GO.CreatePrimitive('Crate', 3)
                cube:SetColliderEnabled(false)
                cube:SetBoxColliderBounds(Vector3.one():get_OriginalVector3(), Vector3.CreateFromXYZ(2, 3, 4):get_OriginalVector3())
                local panel = GO.Find('Panel')
                local point = Vector2.CreateFromXY(1.5, -1.5):get_OriginalVector2()
                assert(not panel:Collider2DOverlapPoint(point))
                panel:SetBoxColliderBounds(Vector3.zero():get_OriginalVector3(), Vector3.CreateFromXYZ(4, 4, 4):get_OriginalVector3())
                assert(panel:Collider2DOverlapPoint(point))
                panel:SetColliderEnabled(false)
                assert(not panel:Collider2DOverlapPoint(point))");

            BoxCollider crate = GameObject.Find("Crate").GetComponent<BoxCollider>();
            Assert.False(crate.enabled);
            Assert.Equal(new Vector3(2, 3, 4), crate.size);
            Assert.Equal(Vector3.one, crate.center);
            Assert.Equal(new Vector2(4, 4), box.size);
        }

        [Fact]
        public void Input_ReadsTheDevice()
        {
            // The chunk's asserts read the three flags as held, pressed this frame and released
            // this frame: space is held and just pressed, Fire1 just released, mouse button 1
            // held.
            Input.SetKey("space", true, true, false);
            Input.SetKey("Fire1", false, false, true);
            Input.SetKey("mouse 1", true, false, false);
            Input.SetAxis("Horizontal", -0.5f);
            Input.mousePosition = new Vector3(100, 50, 0);
            Touch touch = new Touch();
            touch.deltaPosition = new Vector2(1, 2);
            touch.deltaTime = 0.25f;
            touch.fingerId = 7;
            touch.phase = TouchPhase.Moved;
            touch.position = new Vector2(3, 4);
            touch.tapCount = 2;
            Input.touches = new Touch[] { touch };
            // GetPhase gives the enum's integer, 1 for TouchPhase.Moved; GetTouch counts from 0
            // while GetTouchAll returns a Lua array starting at 1. GetAnyKey and GetAnyKeyDown
            // hold because space is held and was just pressed.
            Run(@"
                local Input = require 'UnityInput'
                require 'UnityTouch'
                assert(Input.GetKey('space') and Input.GetKeyDown('space') and not Input.GetKeyUp('space'))
                assert(not Input.GetButton('Fire1') and not Input.GetButtonDown('Fire1') and Input.GetButtonUp('Fire1'))
                assert(Input.GetMouseButton(1) and not Input.GetMouseButtonDown(1) and not Input.GetMouseButtonUp(0))
                assert(Input.GetAxis('Horizontal') == -0.5 and Input.GetAnyKey() and Input.GetAnyKeyDown())
                local x, y = Input.GetMousePosition()
                assert(x == 100 and y == 50 and Input.GetTouchCount() == 1)
                local touch = Input.GetTouch(0)
                assert(touch:GetPhase() == 1 and touch:GetFingerId() == 7 and touch:GetTapCount() == 2 and touch:GetDeltaTime() == 0.25)
                local px, py = touch:GetPosition()
                local dx, dy = touch:GetDeltaPosition()
                assert(px == 3 and py == 4 and dx == 1 and dy == 2)
                assert(#Input.GetTouchAll() == 1 and Input.GetTouchAll()[1]:GetFingerId() == 7)");
        }

        [Fact]
        public void Unity_ReadsTimeScreenAndPrefs()
        {
            Time.time = 12.5f;
            Time.deltaTime = 0.5f;
            Time.frameCount = 30;
            Screen.SetResolution(800, 600, false);
            bool quit = false;
            Application.quitting += () => quit = true;
            // The physics step is not set here: 0.02 is Unity's default fixed time step. Reading
            // 'name', which holds a string, as an int gives the default -1, as does a missing key.
            Run(@"
                local Unity = require 'Unity'
                assert(Unity.GetRunningTime() == 12.5 and Unity.GetFrameTime() == 0.5 and Unity.GetFrameCount() == 30)
                assert(near(Unity.GetPhysicsFrameTime(), 0.02))
                local width, height = Unity.GetScreenSize()
                assert(width == 800 and height == 600)
                Unity.PlayerPrefs_SetString('name', 'hero')
                Unity.PlayerPrefs_SetInt('level', 3)
                Unity.PlayerPrefs_SetFloat('volume', 0.75)
                assert(Unity.PlayerPrefs_GetString('name', '') == 'hero' and Unity.PlayerPrefs_GetInt('level', 0) == 3)
                assert(Unity.PlayerPrefs_GetFloat('volume', 0) == 0.75 and Unity.PlayerPrefs_GetInt('name', -1) == -1)
                assert(Unity.PlayerPrefs_GetString('missing', 'none') == 'none')
                Unity.CleanMemory()
                Unity.ChangeScene('Stage2', true)
                Unity.GameStop()");
            Assert.Equal("Stage2", Application.loadedLevelName);
            Assert.True(quit);
            Run("require('Unity').ChangeScene('Stage3', false)");
            Assert.Equal("Stage3", Application.loadedLevelName);
        }

        [Fact]
        public void Vectors_ComputeEachStatic()
        {
            // Worked values: a = (6, 8) has length 10, so MoveTowards 5 from zero reaches y = 5 *
            // 8 / 10 = 4, and Lerp with t = 2 stops at a, t being clamped to 1; b = (2, 3, -6) has
            // length 7, its dot with one is 2 + 3 - 6 = -1, and MoveTowards 3.5 reaches y = 3.5 *
            // 3 / 7 = 1.5. SmoothDamp writes the new velocity into the wrapper passed in.
            Run(@"
                local V2 = require 'Vector2'
                local V3 = require 'Vector3'
                local a = V2.CreateFromXY(3, 4)
                a:SetX(6) a:SetY(8)
                assert(a:GetMagnitude() == 10 and a:GetSqrMagnitude() == 100 and near(a:GetNormalized():GetX(), 0.6))
                assert(V2.Create():GetX() == 0 and V2.one():GetY() == 1 and V2.right():GetX() == 1 and V2.up():GetY() == 1)
                assert(V2.zero():GetMagnitude() == 0 and V2.CreateFromVector3(V3.one():get_OriginalVector3()):GetX() == 1)
                assert(near(V2.Angle(V2.right(), V2.up()), 90) and near(V2.ClampMagnitude(a, 5):GetMagnitude(), 5))
                assert(V2.Distance(V2.zero(), a) == 10 and V2.Dot(a, V2.one()) == 14 and V2.Lerp(V2.zero(), a, 2):GetX() == 6)
                assert(V2.Max(a, V2.one()):GetY() == 8 and V2.Min(a, V2.one()):GetY() == 1 and near(V2.MoveTowards(V2.zero(), a, 5):GetY(), 4))
                assert(V2.Scale(a, a):GetX() == 36 and V2.Add(a, a):GetX() == 12 and V2.Subtract(a, a):GetX() == 0)
                assert(V2.Multiply(a, 2):GetY() == 16 and V2.Divide(a, 2):GetY() == 4 and V2.Compare(a, V2.CreateFromXY(6, 8)))
                local velocity2 = V2.Create()
                local moved2 = V2.SmoothDamp(V2.zero(), a, velocity2, 0.5, 100, 0.1)
                assert(moved2:GetX() > 0 and moved2:GetX() < 6 and velocity2:GetX() > 0)

                local b = V3.CreateFromXYZ(2, 3, 6)
                b:SetZ(-6)
                assert(b:GetMagnitude() == 7 and b:GetSqrMagnitude() == 49 and near(b:GetNormalized():GetZ(), -6 / 7))
                assert(b:GetX() == 2 and b:GetY() == 3 and V3.Create():GetZ() == 0 and V3.one():GetZ() == 1)
                assert(V3.right():GetX() == 1 and V3.up():GetY() == 1 and V3.zero():GetMagnitude() == 0)
                assert(V3.CreateFromVector2(V2.one():get_OriginalVector2()):GetZ() == 0)
                assert(near(V3.Angle(V3.right(), V3.up()), 90) and near(V3.ClampMagnitude(b, 3.5):GetMagnitude(), 3.5))
                assert(V3.Distance(V3.zero(), b) == 7 and V3.Dot(b, V3.one()) == -1 and V3.Lerp(V3.zero(), b, 0.5):GetZ() == -3)
                assert(V3.Max(b, V3.zero()):GetZ() == 0 and V3.Min(b, V3.zero()):GetZ() == -6 and near(V3.MoveTowards(V3.zero(), b, 3.5):GetY(), 1.5))
                assert(V3.Scale(b, b):GetZ() == 36 and V3.Add(b, b):GetZ() == -12 and V3.Subtract(b, b):GetZ() == 0)
                assert(V3.Multiply(b, 2):GetX() == 4 and V3.Divide(b, 2):GetY() == 1.5 and not V3.Compare(b, V3.one()))
                local velocity3 = V3.Create()
                local moved3 = V3.SmoothDamp(V3.zero(), b, velocity3, 0.5, 100, 0.1)
                assert(moved3:GetZ() < 0 and moved3:GetZ() > -6 and velocity3:GetZ() < 0)");
        }

        [Fact]
        public void FailedCalls_AreLuaErrors()
        {
            // Exceptions from bound C# calls reach Lua as errors with the .NET message, and the
            // state stays usable for each later DoFile; these chunks run without Run's helpers.
            CpLua lua = CpLua.Create();
            Assert.False(lua.DoFile(ChopinCoreTests.Script("local V3 = require 'Vector3' return V3.Angle(nil, V3.one())"), null));
            Assert.Equal("Object reference not set to an instance of an object.", lua.LastErrorMessage);
            Assert.False(lua.DoFile(ChopinCoreTests.Script("require('Vector3').CreateFromXYZ('x', 1, 2)"), null));
            Assert.Contains("cannot be converted to type 'System.Single'", lua.LastErrorMessage);
            Assert.False(lua.DoFile(ChopinCoreTests.Script("require 'NoSuchModule'"), null));
            Assert.Contains("module 'NoSuchModule' not found", lua.LastErrorMessage);

            object[] rets = new object[2];
            // pcall catches the error inside Lua, so DoFile succeeds and returns false and the
            // message; GetX called on 5 rather than a vector has no object to run on.
            Assert.True(lua.DoFile(ChopinCoreTests.Script("return pcall(require('Vector3').GetX, 5)"), rets));
            Assert.Equal(new object[] { false, "Non-static method requires a target." }, rets);
        }
    }
}
