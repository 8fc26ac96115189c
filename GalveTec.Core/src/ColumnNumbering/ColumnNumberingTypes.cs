namespace GalveTec.Core.ColumnNumbering;

/// <summary>Which column categories are numbered.</summary>
public enum ColumnCategoryFilter
{
    Both,
    StructuralColumns,
    Architectural,
}

/// <summary>RowsFirst groups columns into rows by Y; ColumnsFirst groups them by X.</summary>
public enum ColumnSortOrder
{
    RowsFirst,
    ColumnsFirst,
}

public enum HorizontalDirection
{
    LeftToRight,
    RightToLeft,
}

public enum VerticalDirection
{
    TopToBottom,
    BottomToTop,
}
