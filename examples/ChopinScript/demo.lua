-- Requires each bound module and prints what a few calls give.
local UnityGameObject = require "UnityGameObject"
local UnityInput = require "UnityInput"
local UnityTouch = require "UnityTouch"
local Unity = require "Unity"
local Vector2 = require "Vector2"
local Vector3 = require "Vector3"

local box = UnityGameObject.CreatePrimitive("Box", 3)
box:MoveWorld(1, 2, 3)
box:RotateWorld(0, 90, 0)
box:MoveLocal(0, 0, 1)
print("Box position", box:GetPositionWorld())
print("Box angles", box:GetAngleWorld())
print("Found", UnityGameObject.Find("Box"):get_Name())

print("|(3, 4, 0)| =", Vector3.CreateFromXYZ(3, 4, 0):GetMagnitude())
print("up + right =", Vector2.Add(Vector2.up(), Vector2.right()):GetX(), Vector2.Add(Vector2.up(), Vector2.right()):GetY())

Unity.PlayerPrefs_SetInt("score", 120)
print("score", Unity.PlayerPrefs_GetInt("score", 0), "name", Unity.PlayerPrefs_GetString("name", "(none)"))
print("any key", UnityInput.GetAnyKey(), "touches", UnityInput.GetTouchCount(), "frame", Unity.GetFrameCount())
