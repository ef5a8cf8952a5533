-- Boot script: defines the globals the C# side calls (LuaManager, LuaFunSet).

tickCount = 0            -- UpdateLua calls so far (one per fixed step)
actorPositions = {}      -- actor id -> { x, y, z }, as last synced from C#
actorHpRates = {}        -- actor id -> hp rate 0..1 (1 when unknown)
actorShieldRates = {}    -- actor id -> shield rate 0..1 (0 when unknown)
eventCounts = {}         -- event name -> times fired from C#
lastEvent = nil          -- { name = ..., args = { ... } } of the last event from C#
eventHandlers = {}       -- event name -> list of Lua functions called with the event's arguments

-- Lets Lua code listen to an event fired from C#.
function ListenCSharpEvent(name, fn)
    local list = eventHandlers[name]
    if list == nil then
        list = {}
        eventHandlers[name] = list
    end
    list[#list + 1] = fn
end

-- LuaFunSet.FireEvent: the event name, then its arguments.
function CSharpFireEvent(name, ...)
    eventCounts[name] = (eventCounts[name] or 0) + 1
    lastEvent = { name = name, args = { ... } }
    local list = eventHandlers[name]
    if list ~= nil then
        for i = 1, #list do
            list[i](...)
        end
    end
end

-- LuaManager.UpdateLua: one fixed-step tick.
function UpdateLua()
    tickCount = tickCount + 1
end

-- LuaFunSet.SetActorsPosition: id, x, y, z for each actor, as one flat argument list.
function SetActorsPosition(...)
    local n = select('#', ...)
    local args = { ... }
    for i = 1, n - 3, 4 do
        actorPositions[args[i]] = { x = args[i + 1], y = args[i + 2], z = args[i + 3] }
    end
end

function GetActorHpRate(id)
    return actorHpRates[id] or 1
end

function GetActorShieldRate(id)
    return actorShieldRates[id] or 0
end

print("Boot.lua loaded")
