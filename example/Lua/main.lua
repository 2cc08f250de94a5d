-- The scene script of the start: prints what reaches it.
local Main = {}

function Main:BindGameObject(go, data)
    print('BindGameObject', go.name)
end

function Main:InComponentClick(tag, info)
    print('InComponentClick', tag, info.target.name, info.currentTarget and info.currentTarget.name)
end

function Main:OnApplicationQuit()
    print('OnApplicationQuit')
end

return Main
