-- The game's side in its plainest form. A packet is a 2-byte length and a body.
local bLogin = false

chat_main = { RemoveAllData = function() print("chat: all data removed") end }

local function send(strBody)
  networkMgr:SendMessage(string.char(#strBody // 256, #strBody % 256) .. strBody)
end

function LoginToServer()
  print("LoginToServer")
  bLogin = true
  send("login")
  networkMgr:StartHeartMsg()
end

function SendHeart()
  send("heart")
end

function isconnectserver()
  return bLogin, networkMgr:GetCurServerIP()
end

function ReSetGame()
  print("ReSetGame")
  bLogin = false
  networkMgr:StopHeartMsg()
end

function getStringTranslation(strKey)
  return "Network error (" .. strKey .. "). Press Enter to try again."
end

function call_message_box(strKey, nCode)
  print("message box: " .. strKey .. " " .. nCode)
end

-- Takes whole packets; a header whose body has not all come is put back.
function gs_recv()
  while true do
    local head = networkMgr:GetMsg(2)
    if head == nil then break end
    local body = networkMgr:GetMsg(head[0] * 256 + head[1])
    if body == nil then
      networkMgr:InsertMsg(head)
      break
    end
    local chars = {}
    for i = 0, body.Length - 1 do chars[#chars + 1] = string.char(body[i]) end
    local strBody = table.concat(chars)
    print("recv: " .. strBody)
    if strBody == "heart" then networkMgr:ReciveHeartMsg() end
    if strBody == "login" then networkMgr:SetIsReconnect(false) end
  end
  networkMgr:SetReciveFlag(false)
end
