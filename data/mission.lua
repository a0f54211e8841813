-- The plainest level script: it calls each script module once. A level runs it when its
-- ScriptModule names this file (without .lua) and its placed entities are the sentry posts
-- (data 6403), whose post the script knows as its first registered entity and whose waypoint (a
-- marker) as its second. Init runs once while the level loads (no argument) and then every frame
-- with the frame's length in seconds.
frames = 0
pickups = 0

function Init(frameLength)
    if frameLength == nil then
        -- Every frame, and every power-up picked up, is counted.
        events.AddListener(ScriptEventTypes.EveryFrame, function() frames = frames + 1 end)
        events.AddListener(ScriptEventTypes.PowerupPickedUp, function() pickups = pickups + 1 end)
        return
    end

    if sentry == nil then
        -- On the first frame the post gets a sentry of the first player's commander, which
        -- sounds ready, is announced by a talking head and raises the alert after a second.
        local commander = commanders[1]
        sentry = actions.SpawnEntityFromBlueprint(entities[1], nil, assets.GetCarbonAssetByName("Sentry", "EntityBlueprint"))
        audio.TriggerAudio(sentry, audio.GetAudioIDByName("Sentry_Ready"))
        talkingheads.ShowTalkingHead(commander, "Portraits", "Sentry", "The sentry is posted.", "VO_Sentry_Posted", 1, 1,
            function(skipped) talkingHeadSkipped = skipped end)
        actions.WaitForAction(assets.GetCarbonAssetByName("Raise alert after a second", "ActionProviderBase"), sentry, commander, sentry, nil,
            function() alertRaised = true end)
        -- A soldier of the commander (data 6310) made at the post forms a script group of one,
        -- which is sent to the waypoint.
        soldier = actions.SpawnEntityFromBlueprint(entities[1], nil, assets.GetCarbonAssetByName("AI soldier", "EntityBlueprint"))
        squad = ai.CreateGroup({ soldier })
        ai.GroupMove(squad, entities[2])
    end
end
