namespace Pelroria;

/// <summary>
/// Receives a line of diagnostic text.
/// </summary>
public delegate void WriteDiagHandler(string msg);
