namespace BriraRa.Forms.ViewModels
{
    /// <summary>
    /// The panes of the customer list page: the customers (and leads) or the suspended documents.
    /// </summary>
    public enum CustomerListPagePanes
    {
        CustomerList,
        CustomerDocuments
    }
}
