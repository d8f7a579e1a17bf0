// The answer of one API request.
public delegate void OnApiCallBack(JSONObject recv);
