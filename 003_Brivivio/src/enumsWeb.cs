// Modo en que se puede cargar Class Scripts
public enum	TiDirToLoadCS {Local, CommonDir};

// Menu principal, habilitar submenues pasando a este enumerador.
public enum	TiMainMenuKind {Horizontal, Vertical};
