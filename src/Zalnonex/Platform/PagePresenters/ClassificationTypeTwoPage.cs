using Zalnonex.Platform.Layout;
using Zalnonex.Platform.PageContentObjects;
using Zalnonex.Platform.UserInterface;
using Zalnonex.Platform.UserInterface.InputEventProcessors;
using UnityEngine;
using Zalnonex.Platform.Extensions;

namespace Zalnonex.Platform.PagePresenters
{
    /// <summary>
    /// Answers are stacked on top of each other and only one is visible at a time. A counter window
    /// shows how many answers remain.
    /// </summary>
    public class ClassificationTypeTwoPage : ClassificationPage
    {
        private CounterWindow _counterWindowComponent;

        protected override void Start()
        {
            base.Start();

            //show the first answer, disable interaction on the rest
            for (int i = 0; i < answers.Count; i++)
            {
                // Only the item at sibling index 0 starts visible; every other item is hidden.
                if (answers[i].transform.GetSiblingIndex() == 0)
                {
                    answers[i].GetComponent<ClassificationItem>().visible = true;
                }
                else
                {
                    answers[i].GetComponent<ClassificationItem>().visible = false;
                }
            }

            //instantiate a component and count window
            GameObject windowObject = new GameObject();
            _counterWindowComponent = windowObject.AddComponent<CounterWindow>();
            _counterWindowComponent.fullThemeXml = fullThemeXml;
            // The counter takes its theme from the question_counter node of this page's local
            // theme.
            _counterWindowComponent.localThemeXml = localThemeXml.SelectSingleNode("classification_page/question_counter");
            windowObject.transform.SetParent(gameObject.transform, false);

            //set the counter
            SetRemainingItemsCounter();
        }

        protected override void ArrangeItems(GameObject answersContainer)
        {
            // Shuffle before the overlap layout is added. Debug mode keeps the xml order.
            if (!PlatformSettings.knowledgeCheckDebugMode)
            {
                answersContainer.RandomizeChildOrder();
            }

            // add an overlap layout group to the answers container and set it up to lay all of the items directly on top of each other
            OverlapLayoutGroup olg = answersContainer.AddComponent<OverlapLayoutGroup>();
            // Every item is centered at the same spot, so the stack shows as a single item.
            olg.childAlignment = TextAnchor.MiddleCenter;

            // make the overlapping objects slightly higher on the screen than the bins so that they don't cover
            // the labels when the items are directly over the bins. push the items down vertically so they *appear*
            // to be centered on the screen even though the container they are in starts below the bottom of the
            // bins on the screen, but doesn't extend down as far as the top of the window (where the counter is).
            // this is because the container must go down as far as the top of the answer control.
            olg.padding = new RectOffset(0, 0, 80, 0);
        }

        protected override void OnEndDragAnswer(Draggable target)
        {
            ClassificationItem itemComponent = target.gameObject.GetComponent<ClassificationItem>();

            //determine which bin has *any* overlap with the item
            ClassificationBin closestBin = GetClosestIntersection(target);

            //if dropped over a valid bin, then check if it is correct for ANY (it fit overlapped some) of the bins
            if (closestBin != null)
            {
                if (closestBin.IsCorrect(itemComponent))
                {
                    Sound.PlaySoundEffect(Sound.SoundEffectType.CorrectAnswer, fullThemeXml);

                    // iterate over ALL bins and remove this item from any bins where it fits
                    for (int i = 0; i < bins.Count; i++)
                    {
                        ClassificationBin bin = bins[i].GetComponent<ClassificationBin>();

                        //if the fit is still valid, then we need to remove it from this bin, otherwise not
                        if (bin.IsCorrect(itemComponent))
                        {
                            //add it to the valid bin
                            bool pulseEffect = bin != closestBin;
                            bin.AddItemIfCorrect(itemComponent, pulseEffect);

                            //it's out of the pool now, so we hide and deactivate it
                            itemComponent.HideAndDeactivate();
                        }
                    }
                    
                    //remove it from the pool
                    answers.Remove(target.gameObject);

                    // move the dragged object to the end of the list to make it the last visibale thing
                    target.transform.SetAsLastSibling();

                    // enable the preview visibility of the item
                    target.transform.parent.GetChild(0).GetComponent<ClassificationItem>().visible = true;

                    // destroy the item as it is now in one of the bins
                    Destroy(target.gameObject);

                    //let the mixin know
                    CheckAllDone();
                }
                else // invalid item into bin, return it to the answer pool (move first one to the bottom, add it to bin, return item to the pool)
                {
                    Sound.PlaySoundEffect(Sound.SoundEffectType.IncorrectAnswer, fullThemeXml);

                    // disable the preview of a valid answer if it is shown to ensure that the item remains hidden
                    target.gameObject.GetComponent<ClassificationItem>().visible = false;

                    // move the dragged object to the end of the list to make it the last visibale thing
                    target.transform.SetAsLastSibling();

                    // enable the preview visibility of the item
                    target.transform.parent.GetChild(0).GetComponent<ClassificationItem>().visible = true;
                        
                    //add it to the bin
                    closestBin.AddItemIfCorrect(itemComponent, false);

                    //and reset everything about the item
                    itemComponent.ReturnToAnswerPool();
                }
            }
            else //returning the thing
            {
                itemComponent.ReturnToAnswerPool();
            }

            //set the count window
            SetRemainingItemsCounter();
        }

        protected override void OnDraggingAnswer(Draggable target)
        {
            RectTransform rt = target.gameObject.GetComponent<RectTransform>();
            // No drag offset here, so the item's pivot snaps to the pointer.
            rt.position = (target.eventData.position);
            base.OnDraggingAnswer(target);
        }
        private void SetRemainingItemsCounter()
        {
            _counterWindowComponent.count = answers.Count;
        }
    }
}
