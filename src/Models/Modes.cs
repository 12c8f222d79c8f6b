/*
 * The named choices that AppSettings stores: the screen edge the panel slides from, the layout
 * orientation and the colour theme (System follows Windows' app light/dark setting).
 */
namespace SolneRo.Models;

public enum SlideEdge { Left, Right, Top, Bottom }

public enum OrientationMode { Horizontal, Vertical }

public enum ThemeMode { NearDark, Light, Dark, System }
