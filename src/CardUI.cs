/*
 * Pairs an abstract card widget, filled from a data value and shown or hidden through an optional
 * CanvasGroup, with a pool that recycles those widgets. The pool pops hidden cards off a stack,
 * moves them to the requested container, fills and shows them, and pushes them back when cleared;
 * it never destroys a card.
 */
using UnityEngine;
using UnityEngine.UI;

public abstract class CardUI<V> : MouseInteraction, ISelectable {
    [SerializeField] protected CanvasGroup canvasGroup;

    /// <summary>
    /// Fills the card from its data; the pool calls this on every reuse, so it must fully overwrite
    /// earlier contents.
    /// </summary>
    public abstract void Set(V info);

    public virtual void Show() {
        if (canvasGroup != null) {
            canvasGroup.ToggleAlpha(true);
        }
    }
    public virtual void Hide() {
        if (canvasGroup != null) {
            canvasGroup.ToggleAlpha(false);
        }
    }
    public virtual void Select(bool selected) { }
}

/// <summary>
/// Active cards sit in a list and hidden ones on a stack, so the most recently hidden card is
/// reused first.
/// </summary>
public class CardUIPool<T,V> where T : CardUI<V> {

    System.Collections.Generic.Stack<T> inactiveCards = new System.Collections.Generic.Stack<T>();
    System.Collections.Generic.List<T> activeCards = new System.Collections.Generic.List<T>();
    RectTransform cardContainer;
    T cardPrefab;

    public CardUIPool(T prefab) {
        cardPrefab = prefab;
    }
    
    public CardUIPool(T prefab, RectTransform container) {
        cardContainer = container;
        cardPrefab = prefab;
    }

    /// <summary>
    /// The container argument overrides the pool default; with neither set the card is created
    /// without a parent.
    /// </summary>
    public T MakeNewCard(V card, RectTransform container=null) {
        if (container == null) {
            container = cardContainer;
        }
        T newCard;
        if (inactiveCards.Count > 0) {
            newCard = inactiveCards.Pop();
            // Reparents only on change, avoiding layout rebuilds when the card stays in the same
            // container.
            if (newCard.transform.parent != container) {
                newCard.transform.SetParent(container);
            }
            newCard.Set(card);
            newCard.Show();
            activeCards.Add(newCard);
            return newCard;
        }

        // An empty stack gets one new hidden card; the recursive call then pops it, so recursion
        // is one level deep.
        newCard = GameObject.Instantiate(cardPrefab, container);
        newCard.Hide();
        inactiveCards.Push(newCard);
        return MakeNewCard(card, container);
    }

    /// <summary>
    /// Hides every active card and returns it to the stack; the cards stay alive for reuse.
    /// </summary>
    public void HardClearCards() {
        foreach (T card in activeCards) {
            card.Hide();
            inactiveCards.Push(card);
        }
        activeCards.Clear();
    }

    /// <summary>
    /// Cards not currently active are ignored, so clearing the same card twice cannot push it onto
    /// the stack twice.
    /// </summary>
    public void ClearCard(T card) {
        if (activeCards.Contains(card)) {
            card.Hide();
            activeCards.Remove(card);
            inactiveCards.Push(card);
        }
    }
}
