namespace JaldeBex.General { }
