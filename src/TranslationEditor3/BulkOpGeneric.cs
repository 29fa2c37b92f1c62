using System.Data;
using System.Windows.Forms;

namespace TranslationEditor3{
    /// <summary>
    /// A generic bulk operation, which performs a row delegate on a selection of rows.
    /// It wraps <see cref="IBareDelegate"/>. If the opertion needs parameter, it can be provides
    /// as well as the copmonents for a respective dialog.
    /// </summary>
    public class BulkOpGeneric : AbsBulkOpDelegate
    {
        public IBareDelegate Operation { get; set; }
 
        /// <summary>
        /// bulk operatoin constructor
        /// </summary>
        /// <param name="op">intended operation on rows</param>
        /// <param name="iniObj">initialization parameter object</param>
        public BulkOpGeneric(IBareDelegate op, BulkDelegateInit iniObj)
            : base(iniObj)
        {
            Operation = op;
        }
	

        /// <summary>
        /// Executes on a data row of an input enumerator by running the operation
        /// implemented by the wrapped <see cref="IBareDelegate"/>. 
        /// </summary>
        /// <param name="row">current row</param>
        /// <param name="i">enumerating index</param>
        protected override void rowDel(DataRow row, int i)
        {
            Operation.rowDel(row, i, this);
        }
    }
}
