-- The smallest LuaScript.init the game starts with.
function AppearEvent(obj, eventType, ...)
end

function ErrorLog(err, traceBack)
	CsPrint("ErrorLog: " .. tostring(err) .. "\n" .. tostring(traceBack))
end

function OnGUI()
end

CsPrint("LuaScript.init is running")
