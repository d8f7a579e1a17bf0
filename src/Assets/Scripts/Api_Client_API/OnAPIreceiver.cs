// The hook every API answer goes through before its request's callback.
public delegate void OnAPIreceiver(JSONObject jsonObject, OnApiCallBack callback);
