/*
 * Records a pending swap of two items between two board nodes, either on the local board or,
 * through the ANode overloads, on the opponent's board. Add registers the transaction and tags
 * both items with swapTrx. Commit or Rollback then removes it and applies or undoes the node and
 * item links only if it was still registered, so a repeated call leaves the board alone.
 */
using UnityEngine;
using System.Collections.Generic;

public class SwapTransaction
{
	/// <summary>
	/// Commit increments these counters per side, and nothing here decrements them.
	/// </summary>
	public static int activeLocalTx = 0;
	public static int activeOppTx = 0;

	static List<SwapTransaction> _transactions = new List<SwapTransaction>();

	public Node nodeFrom;
	public Node nodeTo;
	public Item itemFrom;
	public Item itemTo;

	public ANode oppNodeFrom;
	public ANode oppNodeTo;
	public AItem oppItemFrom;
	public AItem oppItemTo;

	/// <summary>
	/// Set only by the opponent constructor; it selects which of the two field sets is used, and
	/// the other set stays null.
	/// </summary>
	bool _isOppTx = false;

	public SwapTransaction (Node nodeA, Node nodeB, Item itemA, Item itemB)
	{
		nodeFrom = nodeA;
		nodeTo = nodeB;
		itemFrom = itemA;
		itemTo = itemB;

		itemFrom.swapTrx = this;
		itemTo.swapTrx = this;
	}

	public SwapTransaction (ANode nodeA, ANode nodeB, AItem itemA, AItem itemB)
	{
		oppNodeFrom = nodeA;
		oppNodeTo = nodeB;
		oppItemFrom = itemA;
		oppItemTo = itemB;

		oppItemFrom.swapTrx = this;
		oppItemTo.swapTrx = this;

		_isOppTx = true;
	}

	public static SwapTransaction Add (Node nodeA, Node nodeB, Item itemA, Item itemB)
	{
		SwapTransaction trx = new SwapTransaction (nodeA, nodeB, itemA, itemB);

		_transactions.Add (trx);

		return trx;
	}

	public static SwapTransaction Add (ANode nodeA, ANode nodeB, AItem itemA, AItem itemB)
	{
		SwapTransaction trx = new SwapTransaction (nodeA, nodeB, itemA, itemB);

		_transactions.Add (trx);

		return trx;
	}

	public static void Commit (SwapTransaction t)
	{
		if (t == null) {
			return;
		}

		if (_transactions.Remove (t)) {
			t.CompleteSwap ();
		}

        // The side counter increments on every non-null Commit, whether or not the transaction was
        // still registered.
        if (t.IsOppTx)
        {
            activeOppTx++;
        }
        else
        {
            activeLocalTx++;
        }
	}

	public static void Rollback (SwapTransaction t)
	{
		if (t == null) {
			return;
		}
		
		if (_transactions.Remove (t)) {
			t.CancelSwap ();
		}
	}

	public bool IsOppTx
	{
		get
		{
			return _isOppTx;
		}
	}

	void CompleteSwap ()
	{
		if (_isOppTx) {
			oppNodeFrom.item = oppItemTo;
			oppNodeTo.item = oppItemFrom;

			oppItemFrom.SetNode (oppNodeTo);
			oppItemTo.SetNode (oppNodeFrom);

			oppItemFrom.ResetSwap ();
			oppItemTo.ResetSwap ();
		} else {
			nodeFrom.item = itemTo;
			nodeTo.item = itemFrom;

			itemFrom.SetNode (nodeTo);
			itemTo.SetNode (nodeFrom);

			itemFrom.ResetSwap ();
			itemTo.ResetSwap ();
		}
	}

	/// <summary>
	/// An item is moved back only if its transform is already parented under the other node; an
	/// item still under its own node is left in place.
	/// </summary>
	void CancelSwap ()
	{
		if (_isOppTx) {
			if (oppItemFrom.transform.parent == oppNodeTo.transform) {
				oppNodeFrom.item = oppItemFrom;
				oppItemFrom.node = oppNodeFrom;

				oppItemFrom.transform.SetParent (oppNodeFrom.transform);
			}

			if (oppItemTo.transform.parent == oppNodeFrom.transform) {
				oppNodeTo.item = oppItemTo;
				oppItemTo.node = oppNodeTo;

				oppItemTo.transform.SetParent (oppNodeTo.transform);
			}

			oppItemFrom.ResetSwap ();
			oppItemTo.ResetSwap ();
		} else {
			if (itemFrom.transform.parent == nodeTo.transform) {
				nodeFrom.item = itemFrom;
				itemFrom.SetNode (nodeFrom);
			}

			if (itemTo.transform.parent == nodeFrom.transform) {
				nodeTo.item = itemTo;
				itemTo.SetNode (nodeTo);
			}

			itemFrom.ResetSwap ();
			itemTo.ResetSwap ();
		}
	}
}
