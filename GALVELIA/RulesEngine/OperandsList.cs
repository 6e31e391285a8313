/*
 * Keeps an expression's operand list and each operand's Parent in step. Changes go through the
 * CIValueType.Parent setter: setting Parent to null takes an item out of its expression's list
 * through Remove, and setting it to the owner adds it through Add, so removals here work by
 * clearing Parent rather than touching the list.
 */
using System.Collections;
using System.Collections.Generic;
 
namespace GALVELIA.RulesEngine
{
	public class OperandsList : IList<CIValueType>
	{
        public List<CIValueType> Operands
        {
            get { if (_operands == null) _operands = new List<CIValueType>(); return _operands; }
        }

        public OperandsList(ExpressionType owner) { _owner = owner; }
        /// <summary>
        /// Replaces the backing list and makes the owner the Parent of each item in it that has
        /// none; an item shared with another expression (as a Polish round trip shares literals)
        /// stays listed there.
        /// </summary>
        public void SetOperands(List<CIValueType> operands) { _operands = operands; foreach (CIValueType item in operands) if (item.Parent == null) item.Parent = _owner; }
	 
	    #region IList<CIValueType> Members
		public int IndexOf(CIValueType item) { return Operands.IndexOf(item); }
        public void Insert(int index, CIValueType item) { Operands.Insert(index, item); item.Parent = _owner; }
        public void RemoveAt(int index) { Operands[index].Parent = null; }  
        /// <summary>
        /// With [a, b, c], setting index 1 to d: b loses its Parent and leaves, giving [a, c]; d
        /// gets the owner and is appended, [a, c, d]; then it is moved to the index, giving [a, d,
        /// c].
        /// </summary>
        public CIValueType this[int index] { get { return Operands[index]; } set  { Operands[index].Parent = null; value.Parent = _owner; Operands.Remove(value); Operands.Insert(index, value); } }
	    #endregion

	    #region ICollection<CIValueType> Members
		/// <summary>
		/// The Contains check keeps an item from being listed twice; setting Parent then detaches
		/// it from any other expression.
		/// </summary>
		public void Add(CIValueType item) { if (!Operands.Contains(item)) Operands.Add(item); item.Parent = _owner; }
        /// <summary>
        /// Walks a copy because each cleared Parent removes that item from the list itself.
        /// </summary>
        public void Clear() { foreach (CIValueType c in Operands.ToArray()) c.Parent = null; }
        public bool Contains(CIValueType item) { return Operands.Contains(item); }
        public void CopyTo(CIValueType[] array, int arrayIndex) { Operands.CopyTo(array, arrayIndex); }
        public int Count { get { return Operands.Count; } }
        public bool IsReadOnly { get { return false; } }
        /// <summary>
        /// Returns true even when the item was not listed.
        /// </summary>
        public bool Remove(CIValueType item) { Operands.Remove(item); item.Parent = null; return true; }
	    #endregion

	    #region IEnumerable<CIValueType> Members
		public IEnumerator<CIValueType> GetEnumerator() { return Operands.GetEnumerator(); }
	    #endregion

	    #region IEnumerable Members
		IEnumerator IEnumerable.GetEnumerator() { return Operands.GetEnumerator(); }
	    #endregion

        private List<CIValueType>  _operands;
		private readonly ExpressionType _owner;
	}
}
