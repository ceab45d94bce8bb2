namespace Galreren.Model.FiniteElementAnalysis;

/// <summary>Face of a pane; the values index the per-side result arrays.</summary>
public enum Side { Interior, Exterior }
