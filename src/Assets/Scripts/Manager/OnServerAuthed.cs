// The end of the PvP server authentication.
public delegate void OnServerAuthed(bool success);
