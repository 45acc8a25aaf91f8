using System;
using SELLEVIK.Chopin.Script;

// The Chopin example: runs the Lua file named on the command line in a CpLua state, as a game's script host does.
CpLua lua = CpLua.Create();
if (!lua.DoFile(args[0], null))
{
    Console.Error.WriteLine(lua.LastErrorMessage);
    return 1;
}
return 0;
