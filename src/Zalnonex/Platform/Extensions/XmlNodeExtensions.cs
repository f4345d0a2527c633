using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using System.Xml.XPath;
using UnityEngine;
using Zalnonex.Platform.Controls;

using Zalnonex.Platform.Utilities;
using Zalnonex.Platform.Utilities.Narration;

namespace Zalnonex.Platform.Extensions{
	/// <summary>
	/// Defines extension methods for the <see cref="XmlNode"/> class.
	/// </summary>
	public static class XmlNodeExtensions{
		/// <summary>
		/// The narrator which will be honored before any other narrator when specified as part of a voice in a unit table of contents.
		/// </summary>
		public const string TRANSLATED_CURRICULUM_NARRATOR = "translatedcurriculum";
		/// <summary>
		/// The <see cref="XmlDocument"/> to use for whenever one is needed on a static basis.
		/// </summary>
		static readonly XmlDocument doc = new XmlDocument();
		/// <summary>
		/// Create an <see cref="XmlNode"/> from an XML string.
		/// </summary>
		/// <param name="xmlString">The XML string describing an <see cref="XmlNode"/>.</param>
		/// <param name="preserveWhitespace">Whether to preserve the whitespace present in the XML string.</param>
		/// <returns>An <see cref="XmlNode"/> with the specified properties.</returns>
		public static XmlNode Create(string xmlString, bool preserveWhitespace = false){
			xmlString.ThrowIfNull("xmlString");
			if(xmlString.IsMatchRegex(@"^(<!--)(.*)(-->)$")){
				return doc.CreateComment(xmlString.ReplaceRegex(@"^(<!--)(.*)(-->)$", "$2"));
			}
			if(preserveWhitespace){// If whitespace is to be preserved, disable the safety feature of the XmlDocument class, then reenable it
				doc.PreserveWhitespace = true;
				doc.LoadXml(xmlString);
				doc.PreserveWhitespace = false;
			}
			else{
				doc.LoadXml(xmlString);
			}
			return doc.DocumentElement;
		}
		/// <summary>
		/// Create an <see cref="XmlNode"/> from an XML string.
		/// </summary>
		/// <param name="xmlString">The XML string describing an <see cref="XmlNode"/>.</param>
		/// <param name="ownerDocument">The <see cref="XmlDocument"/> to assign as the owner of the returned <see cref="XmlNode"/>.</param>
		/// <returns>An <see cref="XmlNode"/> with the specified properties.</returns>
		public static XmlNode Create(string xmlString, XmlDocument ownerDocument){
			XmlNode CreateRecursive(XmlNode root){
				XmlNode instance;
				switch(root.NodeType){
					case XmlNodeType.Comment:
						instance = ownerDocument.CreateComment(root.InnerText);
						break;
					case XmlNodeType.Text:
						instance = ownerDocument.CreateTextNode(root.InnerText);
						break;
					default:
						instance = ownerDocument.CreateNode(root.NodeType, root.LocalName, ownerDocument.NamespaceURI);
						if(root.Attributes != null){
							foreach(XmlAttribute xmlAttribute in root.Attributes){
								instance.SetAttribute(xmlAttribute.LocalName, xmlAttribute.Value);
							}
						}
						if(root.ChildNodes != null){
							foreach(XmlNode xmlNode in root.ChildNodes){
								instance.AppendChild(CreateRecursive(xmlNode));
							}
						}
						break;
				}
				return instance;
			}
			xmlString.ThrowIfNull("xmlString");
			ownerDocument.ThrowIfNull("ownerDocument");
			return CreateRecursive(Create(xmlString));
		}
		/// <summary>
		/// Create an <see cref="XmlNode"/> of the specified local name with no content.
		/// </summary>
		/// <param name="localName">The local name to assign to the returned <see cref="XmlNode"/>.</param>
		/// <returns>An <see cref="XmlNode"/> with the specified local name.</returns>
		public static XmlNode CreateNode(string localName){
			return Create("<"+localName+"></"+localName+">");
		}
		/// <summary>
		/// Create an <see cref="XmlNode"/> of the specified local name with the specified content.
		/// </summary>
		/// <param name="localName">The local name to assign to the returned <see cref="XmlNode"/>.</param>
		/// <param name="content">The content string to assign to the returned <see cref="XmlNode"/>.</param>
		/// <returns>An <see cref="XmlNode"/> with the specified properties.</returns>
		public static XmlNode CreateNode(string localName, string content){
			return Create("<"+localName+">"+content+"</"+localName+">");
		}
		/// <summary>
		/// Determines if the specified <see cref="XmlNode"/> is an activity.
		/// </summary>
		/// <param name="instance">The <see cref="XmlNode"/> to check.</param>
		/// <returns><c>true</c> if the specified <see cref="XmlNode"/> is an activity; otherwise, <c>false</c>.</returns>
		public static bool IsDocumentHeaderTypeActivity(this XmlNode instance){
			return IsDocumentHeaderType(instance, "activity");
		}
		/// <summary>
		/// Determines if the specified <see cref="XmlNode"/> is an objective.
		/// </summary>
		/// <param name="instance">The <see cref="XmlNode"/> to check.</param>
		/// <returns><c>true</c> if the specified <see cref="XmlNode"/> is an objective; otherwise, <c>false</c>.</returns>
		public static bool IsDocumentHeaderTypeObjective(this XmlNode instance){
			return IsDocumentHeaderType(instance, "objective");
		}
		/// <summary>
		/// Determines if the specified <see cref="XmlNode"/> is a self-review.
		/// </summary>
		/// <param name="instance">The <see cref="XmlNode"/> to check.</param>
		public static bool IsDocumentHeaderTypeSelfReview(this XmlNode instance){
			return IsDocumentHeaderType(instance, "self-review");
		}
		/// <summary>
		/// Determines if the specified <see cref="XmlNode"/> is a skill.
		/// </summary>
		/// <param name="instance">The <see cref="XmlNode"/> to check.</param>
		/// <returns><c>true</c> if the specified <see cref="XmlNode"/> is a skill; otherwise, <c>false</c>.</returns>
		public static bool IsDocumentHeaderTypeSkill(this XmlNode instance){
			return IsDocumentHeaderType(instance, "skill");
		}
		/// <summary>
		/// Determines if the specified <see cref="XmlNode"/> is a tutorial.
		/// </summary>
		/// <param name="instance">The <see cref="XmlNode"/> to check.</param>
		public static bool IsDocumentHeaderTypeTutorial(this XmlNode instance){
			return IsDocumentHeaderType(instance, "tutorial");
		}
		/// <summary>
		/// Determines if the specified <see cref="XmlNode"/> is a header type with the given name.
		/// </summary>
		/// <param name="instance">The <see cref="XmlNode"/> to check.</param>
		/// <param name="headerType">Then header type name to be checked.</param>
		/// <returns><c>true</c> if the specified <see cref="XmlNode"/> is a header type with the given name; otherwise, <c>false</c>.</returns>
		static bool IsDocumentHeaderType(this XmlNode instance, string headerType){
			if(instance == null){
				return false;
			}
			return instance.GetString("header/type").ToLower() == headerType;
		}
		/// <summary>
		/// Determines if the specified <see cref="XmlNode"/> is an units list.
		/// </summary>
		/// <param name="instance">The <see cref="XmlNode"/> to check.</param>
		/// <returns><c>true</c> if the specified <see cref="XmlNode"/> is an units list; otherwise, <c>false</c>.</returns>
		public static bool IsDocumentTypeUnitsList(this XmlNode instance){
			return IsDocumentType(instance, "units_list");
		}
		/// <summary>
		/// Determines if the specified <see cref="XmlNode"/> is an unit table of contents.
		/// </summary>
		/// <param name="instance">The <see cref="XmlNode"/> to check.</param>
		/// <returns><c>true</c> if the specified <see cref="XmlNode"/> is an unit table of contents; otherwise, <c>false</c>.</returns>
		public static bool IsDocumentTypeUnitToc(this XmlNode instance){
			return IsDocumentType(instance, "unit_toc");
		}
		/// <summary>
		/// Determines if the specified <see cref="XmlNode"/> is a learning activity package table of contents.
		/// </summary>
		/// <param name="instance">The <see cref="XmlNode"/> to check.</param>
		/// <returns><c>true</c> if the specified <see cref="XmlNode"/> is a learning activity package table of contents; otherwise, <c>false</c>.</returns>
		public static bool IsDocumentTypeLapToc(this XmlNode instance){
			return IsDocumentType(instance, "lap_toc");
		}
		public static bool IsDocumentTypeSoa(this XmlNode instance){
			return IsDocumentType(instance, "soa");
		}
		/// <summary>
		/// Determines if the specified <see cref="XmlNode"/> is a self-review.
		/// </summary>
		/// <param name="instance">The <see cref="XmlNode"/> to check.</param>
		public static bool IsDocumentTypeSelfReview(this XmlNode instance){
			return IsDocumentType(instance, "self_review")
				|| IsDocumentType(instance, "sr2");
		}
		/// <summary>
		/// Determines if the specified <see cref="XmlNode"/> is a type one self-review.
		/// </summary>
		/// <param name="instance">The <see cref="XmlNode"/> to check.</param>
		public static bool IsDocumentTypeSelfReviewTypeOne(this XmlNode instance){
			return IsDocumentType(instance, "self_review");
		}
		/// <summary>
		/// Determines if the specified <see cref="XmlNode"/> is a type two self-review.
		/// </summary>
		/// <param name="instance">The <see cref="XmlNode"/> to check.</param>
		public static bool IsDocumentTypeSelfReviewTypeTwo(this XmlNode instance){
			return IsDocumentType(instance, "sr2");
		}
		/// <summary>
		/// Determines if the specified <see cref="XmlNode"/> is formula.
		/// </summary>
		/// <param name="instance">The <see cref="XmlNode"/> to check.</param>
		/// <returns><c>true</c> if the specified <see cref="XmlNode"/> is formula; otherwise, <c>false</c>.</returns>
		public static bool IsDocumentTypeFormula(this XmlNode instance){
			return IsDocumentType(instance, "formulaDisplay");
		}
		/// <summary>
		/// Determines if the specified <see cref="XmlNode"/> is an interaction.
		/// </summary>
		/// <param name="instance">The <see cref="XmlNode"/> to check.</param>
		/// <returns><c>true</c> if the specified <see cref="XmlNode"/> is an interaction; otherwise, <c>false</c>.</returns>
		public static bool IsDocumentTypeInteraction(this XmlNode instance){
			return IsDocumentType(instance, "interaction");
		}
		/// <summary>
		/// Determines if the specified <see cref="XmlNode"/> is a multiple choice interaction.
		/// </summary>
		/// <param name="instance">The <see cref="XmlNode"/> to check.</param>
		/// <returns><c>true</c> if the specified <see cref="XmlNode"/> is a multiple choice interaction; otherwise, <c>false</c>.</returns>
		public static bool IsDocumentTypeMultipleChoice(this XmlNode instance){
			return IsDocumentType(instance, "multiple_choice");
		}
		/// <summary>
		/// Determines if the specified <see cref="XmlNode"/> is a step-by-step.
		/// </summary>
		/// <param name="instance">The <see cref="XmlNode"/> to check.</param>
		/// <returns><c>true</c> if the specified <see cref="XmlNode"/> is a step-by-step; otherwise, <c>false</c>.</returns>
		public static bool IsDocumentTypeStepByStep(this XmlNode instance){
			return IsDocumentType(instance, "sbs");
		}
		/// <summary>
		/// Determines if the specified <see cref="XmlNode"/> is a table.
		/// </summary>
		/// <param name="instance">The <see cref="XmlNode"/> to check.</param>
		/// <returns><c>true</c> if the specified <see cref="XmlNode"/> is a table; otherwise, <c>false</c>.</returns>
		public static bool IsDocumentTypeTable(this XmlNode instance){
			return IsDocumentType(instance, "table");
		}
		/// <summary>
		/// Determines if the specified <see cref="XmlNode"/> is a tabs.
		/// </summary>
		/// <param name="instance">The <see cref="XmlNode"/> to check.</param>
		/// <returns><c>true</c> if the specified <see cref="XmlNode"/> is a tabs; otherwise, <c>false</c>.</returns>
		public static bool IsDocumentTypeTabs(this XmlNode instance){
			return IsDocumentType(instance, "tabsDisplay");
		}
		/// <summary>
		/// Determines if the specified <see cref="XmlNode"/> is a theme.
		/// </summary>
		/// <param name="instance">The <see cref="XmlNode"/> to check.</param>
		/// <returns><c>true</c> if the specified <see cref="XmlNode"/> is a theme; otherwise, <c>false</c>.</returns>
		public static bool IsDocumentTypeTheme(this XmlNode instance){
			return IsDocumentType(instance, "template");
		}
		/// <summary>
		/// Determines if the specified <see cref="XmlNode"/> is a document with the given type name.
		/// </summary>
		/// <param name="instance">The <see cref="XmlNode"/> to check.</param>
		/// <param name="localName">Then local name to be checked.</param>
		/// <returns><c>true</c> if the specified <see cref="XmlNode"/> is a document with the given type name; otherwise, <c>false</c>.</returns>
		static bool IsDocumentType(this XmlNode instance, string localName){
			if(instance == null){
				return false;
			}
			if(instance.LocalName == localName){
				return true;
			}
			return false;
		}
		/// <summary>
		/// Determines if the specified <see cref="XmlNode"/> has a text safe area defined for it.
		/// </summary>
		/// <param name="instance">The <see cref="XmlNode"/> to check.</param>
		/// <returns><c>true</c> if the specified <see cref="XmlNode"/> has a text safe area defined for it; otherwise, <c>false</c>.</returns>
		public static bool NodeHasTextSafeArea(this XmlNode instance){
			instance.ThrowIfNull("instance");
			return instance != null
				&& instance.NodeHasValue("@textSafeAreaX")
				&& instance.NodeHasValue("@textSafeAreaY")
				&& instance.NodeHasValue("@textSafeAreaWidth")
				&& instance.NodeHasValue("@textSafeAreaHeight")
				;
		}
		/// <summary>
		/// Determines if the specified <see cref="XmlNode"/> has media padding defined for it.
		/// </summary>
		/// <param name="instance">The <see cref="XmlNode"/> to check.</param>
		/// <returns><c>true</c> if the specified <see cref="XmlNode"/> has media padding defined for it; otherwise, <c>false</c>.</returns>
		public static bool NodeHasMediaPadding(this XmlNode instance){
			instance.ThrowIfNull("instance");
			return instance != null
				&& (instance.NodeHasValue("@paddingLeft")
				|| instance.NodeHasValue("@paddingRight")
				|| instance.NodeHasValue("@paddingBottom")
				|| instance.NodeHasValue("@paddingTop"))
				;
		}
		/// <summary>
		/// Determines if the specified <see cref="XmlNode"/> has a control node of type focus.
		/// </summary>
		/// <param name="instance">The <see cref="XmlNode"/> to check.</param>
		/// <returns><c>true</c> if the specified <see cref="XmlNode"/> has a control node of type focus; otherwise, <c>false</c>.</returns>
		public static bool NodeHasFocusControl(this XmlNode instance){
			if(instance != null){
				foreach(XmlNode xmlNodeControl in instance.SelectNodes("control")){
					if(xmlNodeControl.GetString("@type") == "focus"){
						return true;
					}
				}
			}
			return false;
		}
		/// <summary>
		/// Determines if the specified <see cref="XmlNode"/> is a child of a knowledge check.
		/// </summary>
		/// <param name="instance">The <see cref="XmlNode"/> to check.</param>
		/// <returns><c>true</c> if the specified <see cref="XmlNode"/> is a child of a knowledge check; otherwise, <c>false</c>.</returns>
		public static bool NodeIsChildOfKnowledgeCheck(this XmlNode instance){
			// Returns whether the given element name is a knowledge check top level element
			bool IsKnowledgeCheckTopLevelElementName(string localName){
				if(localName == "answer"
				|| localName == "multiple_choice"
				|| localName == "question"
				|| localName == "self_review"
				|| localName == "sr2"
				){
					return true;
				}
				return false;
			}
			// Returns whether the given interaction type is a valid child of a knowledge check
			bool IsKnowledgeCheckAttribute(string interactionType){
				switch(interactionType){
					case "calc":
					case "calculation":
					case "classification":
					case "classification_type_2":
					case "combo":
					case "dnd":
					case "find_and_fix":
					case "multiple_choice":
					case "step_sequence":
						return true;
				}
				return false;
			}
			instance.ThrowIfNull("instance");
			for(;instance != null;instance = instance.ParentNode){
				if(IsKnowledgeCheckTopLevelElementName(instance.LocalName)){
					return true;
				}
				if(instance.LocalName == "page" && IsKnowledgeCheckAttribute(instance.GetInteractionType(true))){
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Determines if the specified <see cref="XmlNode"/> is a child of a skill or activity.
		/// </summary>
		/// <param name="instance">The <see cref="node"/> to check.</param>
		/// <returns><c>true</c> if the specified <see cref="XmlNode"/> is a child of a skill or activity; otherwise, <c>false</c>.</returns>
		public static bool NodeIsChildOfSkillOrActivity(this XmlNode instance){
			instance.ThrowIfNull("instance");
			for(;instance != null;instance = instance.ParentNode){
				if(instance.LocalName.ToLower() == "soa"){
					if(instance.GetString("header/type").ToLower() == "skill"
					|| instance.GetString("header/type").ToLower() == "activity"
					){
						return true;
					}
				}
			}
			return false;
		}
		/// <summary>
		/// Determines if the specified <see cref="XmlNode"/> should use the default sub-layout <see cref="LayoutType.Right"/>.
		/// </summary>
		/// <param name="instance">The <see cref="XmlNode"/> to be checked.</param>
		/// <returns><c>true</c> if the specified <see cref="XmlNode"/> should use the default sub-layout <see cref="LayoutType.Right"/>;
		/// otherwise, <c>false</c>.</returns>
		public static bool NodeIsDefaultLayoutRight(this XmlNode instance){
			return instance != null
				&& (instance.LocalName == "question" // Questions default to using a right sub-layout
					|| instance.LocalName == "content" // Content elements default to using a right sub-layout
						|| instance.LocalName == "steps_interaction_step" // Steps in sequence interactions default to using a right sub-layout
						|| instance.GetInteractionType() == "calc" // Calculation knowledge checks default to using a right sub-layout
						|| instance.GetInteractionType() == "calculation"
				  )
				;
		}
		/// <summary>
		/// Determines if the specified <see cref="XmlNode"/> should use the default sub-layout <see cref="LayoutType.Vertical"/>.
		/// </summary>
		/// <param name="instance">The <see cref="XmlNode"/> to be checked.</param>
		/// <returns><c>true</c> if the specified <see cref="XmlNode"/> should use the default sub-layout <see cref="LayoutType.Vertical"/>;
		/// otherwise, <c>false</c>.</returns>
		public static bool NodeIsDefaultLayoutVertical(this XmlNode instance){
			return instance != null
				&& (instance.GetInteractionType() == "associated") // Associated knowledge checks default to using a vertical sub-layout.
				;
		}
		/// <summary>
		/// Determines the layout type of the specified <see cref="XmlNode"/>.
		/// </summary>
		/// <param name="instance">The <see cref="XmlNode"/> whose layout type is to be determined.</param>
		/// <returns>The layout type of the specified <see cref="XmlNode"/>.</returns>
		public static string GetLayoutType(this XmlNode instance){
			if(instance == null){
				return "left";
			}
			string layoutType = instance.GetString("@layout");
			if(layoutType == ""){// If no layout is specified, use the default layout
				layoutType = NodeIsDefaultLayoutVertical(instance) ? "vertical"
					: NodeIsDefaultLayoutRight(instance) ? "right"
					: "left";
			}
			return layoutType;
		}
		/// <summary>
		/// Determines if the specified <see cref="XmlNode"/> should not have proper name highlighting through the glossary performed upon it.
		/// </summary>
		/// <param name="instance">The <see cref="XmlNode"/> to check.</param>
		/// <returns><c>true</c> if the specified <see cref="XmlNode"/> should not have proper name highlighting through the glossary performed upon it; otherwise, <c>false</c>.</returns>
		public static bool NodeShouldHaveGlossaryHighlightingDisabled(this XmlNode instance){
			// Returns the cascaded state of the disable glossary highlighting attribute of the ancestors of the specified node, if any such ancestor is not set to default
			string GetCascadedDisableGlossaryHighlighting(XmlNode root){
				for(;root != null;root = root.ParentNode){
					if(root.NodeExists("@disableGlossaryHighlighting")){
						return root.GetString("@disableGlossaryHighlighting");
					}
				}
				return "";
			}
			instance.ThrowIfNull("instance");
			string cascadedDisbleGlossaryHighlighting = GetCascadedDisableGlossaryHighlighting(instance);
			if(cascadedDisbleGlossaryHighlighting == "false"){// Glossary highlighting should be disabled if the cascaded state is false
				return false;
			}
			if(cascadedDisbleGlossaryHighlighting == "true"){// Or if the cascaded state is true
				return true;
			}
			return instance.GetBool("@disableGlossaryHighlighting")
				 || instance.NodeIsChildOfZonepopPopup()
				 || instance.NodeIsChildOfKnowledgeCheck()
				 || instance.NodeIsChildOfSkillOrActivity()
				 ;
		}
		/// <summary>
		/// Marks the specified node to indicate that it is a zonepop content popup.
		/// </summary>
		/// <param name="instance">The <see cref="XmlNode"/> to modify.</param>
		/// <returns>The modified <see cref="XmlNode"/>.</returns>
		public static XmlNode MarkAsZonepopContentPopup(this XmlNode instance){
			instance.ThrowIfNull("instance");
			instance.SetAttribute(ZONEPOP_IDENTIFIER_ATTRIBUTE_NAME, "true");
			return instance;
		}
		/// <summary>
		/// Determines if the specified <see cref="XmlNode"/> is a child of a zonepop popup.
		/// </summary>
		/// <param name="instance">The <see cref="XmlNode"/> to check.</param>
		/// <returns><c>true</c> if the specified <see cref="XmlNode"/> is a child of a zonepop popup; otherwise, <c>false</c>.</returns>
		public static bool NodeIsChildOfZonepopPopup(this XmlNode instance){
			instance.ThrowIfNull("instance");
			bool inBranch = false;
			bool inZonepop = false;
			for(;instance != null;instance = instance.ParentNode){
				if(instance.GetBool("@"+ZONEPOP_IDENTIFIER_ATTRIBUTE_NAME)){
					return true;
				}
				if(instance.LocalName == "branch"){
					inBranch = true;
				}
				if(instance.LocalName == "page" && instance.GetInteractionType(true).IsZonepopType()){
					inZonepop = true;
				}
			}
			return inBranch && inZonepop;
		}
		/// <summary>
		/// Determines if the specified <see cref="XmlNode"/> is a platform label.
		/// </summary>
		/// <param name="instance">The <see cref="XmlNode"/> to check.</param>
		/// <returns><c>true</c> if the specified <see cref="XmlNode"/> is a platform label; otherwise, <c>false</c>.</returns>
		public static bool NodeIsPlatformLabel(this XmlNode instance){
			instance.ThrowIfNull("instance");
			return instance != null && instance.LocalName == "labels" && instance.NodeHasValue("@textX");
		}
		/// <summary>
		/// Determines if the specified <see cref="XmlNode"/> has a callout arrow defined for it.
		/// </summary>
		/// <param name="instance">The <see cref="XmlNode"/> to check.</param>
		/// <returns><c>true</c> if the specified <see cref="XmlNode"/> has a callout arrow defined for it; otherwise, <c>false</c>.</returns>
		public static bool NodeHasCalloutArrow(this XmlNode instance){
			return instance != null && instance.NodeHasValue("@arrowX") && instance.NodeHasValue("@arrowY");
		}
		/// <summary>
		/// Determines if the specified <see cref="XmlNode"/> has callout text defined for it.
		/// </summary>
		/// <param name="instance">The <see cref="XmlNode"/> to check.</param>
		/// <returns><c>true</c> if the specified <see cref="XmlNode"/> has callout text defined for it; otherwise, <c>false</c>.</returns>
		public static bool NodeHasCalloutText(this XmlNode instance){
			return instance != null && instance.NodeHasValue("value");
		}
		/// <summary>
		/// Determines if the specified <see cref="XmlNode"/> has a callout with an arrow and a drawn background.
		/// </summary>
		/// <param name="instance">The <see cref="XmlNode"/> to check.</param>
		/// <returns><c>true</c> if the specified <see cref="XmlNode"/> has a callout with an arrow and a drawn background; otherwise, <c>false</c>.</returns>
		public static bool NodeHasCalloutArrowWithDrawnBackground(this XmlNode instance){
			return instance != null && instance.GetString("@type").IsCalloutArrowWithDrawnBackgroundType();
		}
		/// <summary>
		/// Determines if the specified <see cref="XmlNode"/> is a header type, H1-6.
		/// </summary>
		/// <param name="instance">The <see cref="XmlNode"/> to be checked.</param>
		/// <returns><c>true</c> if the specified <see cref="XmlNode"/> is a header type, H1-6; otherwise, <c>null</c></returns>
		public static bool NodeIsHeaderType(this XmlNode instance){
			instance.ThrowIfNull("instance");
			switch(instance.LocalName){
				case "H1":
				case "H2":
				case "H3":
				case "H4":
				case "H5":
				case "H6":
					return true;
			}
			return false;
		}
		/// <summary>
		/// Determines if the specified <see cref="XmlNode"/> is text type content, a possibly empty node that contains text or child content nodes that will yield text.
		/// </summary>
		/// <param name="instance">The <see cref="XmlNode"/> to be checked.</param>
		/// <returns><c>true</c> if the specified <see cref="XmlNode"/> is text type content; otherwise, <c>null</c></returns>
		public static bool NodeIsTextTypeContent(this XmlNode instance){
			instance.ThrowIfNull("instance");
			switch(instance.LocalName){
				case "TB":
				case "H1":
				case "H2":
				case "H3":
				case "H4":
				case "H5":
				case "H6":
				case "bulletedtextbox":
				case "questions":
				case "sidebar":
					return true;
			}
			return false;
		}
		/// <summary>
		/// Determines if the specified text content node has multiple lines.
		/// </summary>
		/// <param name="instance">The node whose content is to be checked.</param>
		/// <returns>Whether the specified node's content has multiple lines.</returns>
		public static bool NodeHasTextTypeContent(this XmlNode instance){
			instance.ThrowIfNull("instance");
			foreach(XmlNode xmlNodeContent in instance.ChildNodes){
				if(xmlNodeContent.NodeIsTextTypeContent()){
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Gets a child version node from an unit table of contents with the specified values.
		/// </summary>
		/// <param name="instance">The <see cref="XmlNode"/> to retrieve from.</param>
		/// <param name="letterVersion">The letter version of the child version to retrieve.</param>
		/// <param name="editionNumber">The edition number of the child version to retrieve.</param>
		/// <param name="xType">The x type of the child version to retrieve.</param>
		/// <returns>The child <see cref="XmlNode"/> with the specified values, if it exists; otherwise, <c>null</c>.</returns>
		public static XmlNode GetVersionFromUnitToc(this XmlNode instance, string letterVersion, string editionNumber, string xType){
			if(instance != null && instance.IsDocumentTypeUnitToc()){
				foreach(XmlNode xmlNodeVersion in instance.SelectNodes("version")){
					if(xmlNodeVersion.GetString("letter_version").ToLower() == letterVersion.ToLower()
					   && xmlNodeVersion.GetString("edition") == editionNumber
					   && xmlNodeVersion.GetString("xType").ToLower() == xType.ToLower()
					){
						return xmlNodeVersion;
					}
				}
			}
			return null;
		}
		/// <summary>
		/// Gets the child SOA source from a version that corresponds to the specified lap number.
		/// </summary>
		/// <param name="instance">The <see cref="XmlNode"/> to retrieve from.</param>
		/// <param name="lapNumber">The lap number to use to retrieve the child SOA source.</param>
		/// <returns>The child SOA source corresponding to the specified lap number, if it exists; otherwise, <c>null</c>.</returns>
		public static XmlNode GetSoaSourceFromLapNumber(this XmlNode instance, int lapNumber){
			if(instance != null && instance.LocalName == "version"){
				foreach(XmlNode xmlNodeSoaSource in instance.SelectNodes("lap/soa_source")){
					if(xmlNodeSoaSource.GetLapNumber() == lapNumber){
						return xmlNodeSoaSource;
					}
				}
			}
			return null;
		}
		/// <summary>
		/// Gets the lap number of the specified SOA source.
		/// </summary>
		/// <param name="instance">The <see cref="XmlNode"/> to retrieve the lap number from.</param>
		/// <returns>The <see cref="int"/> lap number of the specified SOA source.</returns>
		public static int GetLapNumber(this XmlNode instance){
			int lapNumber = 1;
			if(instance != null && instance.LocalName == "soa_source"){
				foreach(XmlNode xmlNode in instance.ParentNode.SelectNodes(instance.LocalName)){
					if(xmlNode.NodeHasValue("@lapNum")){
						lapNumber = xmlNode.GetInt("@lapNum");
					}
					if(instance == xmlNode){
						break;
					}
					lapNumber += 1;
				}
			}
			return lapNumber;
		}
		/// <summary>
		/// Gets the text of all immediate child text nodes of the specified <see cref="XmlNode"/>, delineated by line breaks.
		/// </summary>
		/// <param name="instance">The <see cref="XmlNode"/> to retrieve the text children from.</param>
		/// <returns>A <see cref="string"/> containing the text of all immediate child text nodes of the specified <see cref="XmlNode"/>, delineated by line breaks.</returns>
		public static string GetTextChildren(this XmlNode instance){
			instance.ThrowIfNull("instance");
			string textChildren = "";
			foreach(XmlNode xmlNodeChild in instance.ChildNodes){
				if(xmlNodeChild.NodeType == XmlNodeType.Element){
					switch(xmlNodeChild.LocalName){
						case "TB":
							if(textChildren != ""){
								textChildren += "\n";
								textChildren += "\n";
							}
							textChildren += xmlNodeChild.GetString("text").CleanUp();
							break;
						case "bulletedtextbox":
							foreach(XmlNode xmlNodeChildBullet in xmlNodeChild.SelectNodes("bullet")){
								if(textChildren != ""){
									textChildren += "\n";
									textChildren += "\n";
								}
								textChildren += "&#8226; "+xmlNodeChildBullet.GetString("text").CleanUp();
							}
							break;
					}
				}
			}
			return textChildren;
		}
		/// <summary>
		/// Determines if the specified <see cref="XmlNode"/> contains a node at the given XPath.
		/// </summary>
		/// <param name="instance">The <see cref="XmlNode"/> to inspect.</param>
		/// <param name="xpath">The XPath to inspect.</param>
		/// <returns><c>true</c> if the the specified <see cref="XmlNode"/> contains a node at the given XPath; otherwise, <c>false</c>.</returns>
		public static bool NodeExists(this XmlNode instance, string xpath){
			instance.ThrowIfNull("instance");
			xpath.ThrowIfNull("xpath");
			return instance.SelectSingleNode(xpath) != null;
		}
		/// <summary>
		/// Gets the index of the specified <see cref="XmlNode"/> in a list of <see cref="XmlNodes"/> that are ancestral siblings.
		/// </summary>
		/// <param name="instance">The <see cref="XmlNode"/> for which to retrieve the index.</param>
		/// <returns>The index of the the specified <see cref="XmlNode"/> within the list of ancestral siblings, treated as zero-based indexing.</returns>
		public static int NodeIndex(this XmlNode instance){
			instance.ThrowIfNull("instance");
			int index = 0;
			if(instance.ParentNode != null){
				foreach(XmlNode xmlNodeSibling in instance.ParentNode.ChildNodes){
					if(xmlNodeSibling == instance){
						return index;
					}
					index+=1;
				}
			}
			return index;
		}
		/// <summary>
		/// Determines the index of the specified <see cref="XmlNode"/> among its ancestral siblings of the same <see cref="XmlNode.LocalName"/>.
		/// </summary>
		/// <param name="instance">The <see cref="XmlNode"/> to inspect.</param>
		/// <returns>The index of the specified <see cref="XmlNode"/> among its ancestral siblings of the same <see cref="XmlNode.LocalName"/>.</returns>
		public static int NodeIndexOfType(this XmlNode instance){
			instance.ThrowIfNull("instance");
			int index = 0;
			if(instance.ParentNode != null){
				foreach(XmlNode xmlNodeSibling in instance.ParentNode.ChildNodes){
					if(xmlNodeSibling == instance){
						return index;
					}
					if(xmlNodeSibling.LocalName == instance.LocalName){
						index += 1;
					}
				}
			}
			return index;
		}
		/// <summary>
		/// Determines if the specified <see cref="XmlNode"/> contains a node with a value at the given XPath.
		/// </summary>
		/// <param name="instance">The <see cref="XmlNode"/> to inspect.</param>
		/// <param name="xpath">The XPath to inspect.</param>
		/// <returns><c>true</c> if the the specified <see cref="XmlNode"/> contains a node with a value at the given XPath; otherwise, <c>false</c>.</returns>
		public static bool NodeHasValue(this XmlNode instance, string xpath){
			instance.ThrowIfNull("instance");
			xpath.ThrowIfNull("xpath");
			return instance.SelectSingleNode(xpath) != null && instance.GetString(xpath) != "";
		}
		/// <summary>
		/// Gets the document root node of the specified <see cref="XmlNode"/>.
		/// </summary>
		/// <param name="instance">The <see cref="XmlNode"/> for which to retrieve the document root node.</param>
		/// <returns>The <see cref="XmlNode"/> corresponding to the documen root node of the specified <see cref="XmlNode"/>.</returns>
		public static XmlNode DocumentRoot(this XmlNode instance){
			instance.ThrowIfNull("instance");
			XmlNode root = instance.OwnerDocument.DocumentElement;
			if(root == null){
				for(;instance != null;instance = instance.ParentNode){
					root = instance;
				}
			}
			return root;
		}
		/// <summary>
		/// Gets the root node of the specified <see cref="XmlNode"/>.
		/// </summary>
		/// <param name="instance">The <see cref="XmlNode"/> for which to retrieve the root node.</param>
		/// <returns>The <see cref="XmlNode"/> corresponding to the root of the specified <see cref="XmlNode"/>.</returns>
		public static XmlNode NodeRoot(this XmlNode instance){
			instance.ThrowIfNull("instance");
			XmlNode root = instance;
			for(;instance != null && instance.NodeType != XmlNodeType.Document;instance = instance.ParentNode){
				root = instance;
			}
			return root;
		}
		/// <summary>
		/// Determines if the specified <see cref="XmlNode"/> is the root node.
		/// </summary>
		/// <param name="instance">The <see cref="XmlNode"/> to check.</param>
		/// <returns><c>true</c> if the specified <see cref="XmlNode"/> is the root node; otherwise, <c>false</c>.</returns>
		public static bool IsDocumentRoot(this XmlNode instance){
			instance.ThrowIfNull("instance");
			return instance == instance.OwnerDocument.DocumentElement;
		}
		/// <summary>
		/// Determines if the specified media is displayable.
		/// </summary>
		/// <param name="instance">The <see cref="XmlNode"/> containing the media to check.</param>
		/// <returns><c>true</c> if the specified media is displayable; otherwise, <c>false</c>.</returns>
		public static bool IsDisplayableMedia(this XmlNode instance){
			return instance != null && (instance.GetString("file") != "" || instance.GetString("@type") == "reference" || instance.GetString("@type") == "blank");
		}
		/// <summary>
		/// Creates a <see cref="XmlNode"/> from an XML string.
		/// </summary>
		/// <param name="instance">Instance on which to call.</param>
		/// <param name="xml">The XML string describing an <see cref="XmlNode"/>.</param>
		/// <returns>An <see cref="XmlNode"/> with the specified properties.</returns>
		public static XmlNode Create(this XmlNode instance, string xml){
			instance.ThrowIfNull("instance");
			xml.ThrowIfNullOrEmpty("xml");
			return Create(xml, instance.OwnerDocument);
		}
		/// <summary>
		/// Inserts a node into the specified collection or after the specified node.
		/// </summary>
		/// <param name="instance">Instance on which to call.</param>
		/// <param name="xml">The XML string describing an <see cref="XmlNode"/>.</param>
		/// <param name="refChild">The node that this operation should be performed before or in reference to.</param>
		/// <returns>The <see cref="XmlNode"/> describing the node being ienserted.</returns>
		public static XmlNode InsertAfter(this XmlNode instance, string xml, XmlNode refChild){
			instance.ThrowIfNull("instance");
			xml.ThrowIfNull("xml");
			return instance.InsertAfter(Create(xml, instance.OwnerDocument), refChild);
		}
		/// <summary>
		/// Inserts a node into the specified collection or before the specified node.
		/// </summary>
		/// <param name="instance">Instance on which to call.</param>
		/// <param name="xml">The XML string describing an <see cref="XmlNode"/>.</param>
		/// <param name="refChild">The node that this operation should be performed before or in reference to.</param>
		/// <returns>The <see cref="XmlNode"/> describing the node being ienserted.</returns>
		public static XmlNode InsertBefore(this XmlNode instance, string xml, XmlNode refChild){
			instance.ThrowIfNull("instance");
			xml.ThrowIfNull("xml");
			return instance.InsertBefore(Create(xml, instance.OwnerDocument), refChild);
		}
		/// <summary>
		/// Inserts a node after the last child node of the current node.
		/// </summary>
		/// <param name="instance">Instance on which to call.</param>
		/// <param name="xml">The XML string describing an <see cref="XmlNode"/>.</param>
		/// <returns>The <see cref="XmlNode"/> describing the node being ienserted.</returns>
		public static XmlNode AppendChild(this XmlNode instance, string xml){
			instance.ThrowIfNull("instance");
			xml.ThrowIfNull("xml");
			return instance.AppendChild(Create(xml, instance.OwnerDocument));
		}
		/// <summary>
		/// Inserts a node before the first child node of the current node.
		/// </summary>
		/// <param name="instance">Instance on which to call.</param>
		/// <param name="xml">The XML string describing an <see cref="XmlNode"/>.</param>
		/// <returns>The <see cref="XmlNode"/> describing the node being ienserted.</returns>
		public static XmlNode PrependChild(this XmlNode instance, string xml){
			instance.ThrowIfNull("instance");
			xml.ThrowIfNull("xml");
			return instance.PrependChild(Create(xml, instance.OwnerDocument));
		}
		/// <summary>
		/// Replaces the child node.
		/// </summary>
		/// <param name="instance">Instance on which to call.</param>
		/// <param name="xml">The XML string describing an <see cref="XmlNode"/>.</param>
		/// <param name="oldChild">The node to replace.</param>
		/// <returns>The replaced node.</returns>
		public static XmlNode ReplaceChild(this XmlNode instance, string xml, XmlNode oldChild){
			instance.ThrowIfNull("instance");
			xml.ThrowIfNull("xml");
			xml.ThrowIfNull("oldChild");
			return instance.ReplaceChild(Create(xml, instance.OwnerDocument), oldChild);
		}
		/// <summary>
		/// Copies an attribute to the specified <see cref="XmlNode"/>.
		/// </summary>
		/// <param name="instance">The <see cref="XmlNode"/> to copy the attribute to.</param>
		/// <param name="source">The <see cref="XmlNode"/> to copy the attribute from.</param>
		/// <param name="name">The name of the attribute to copy.</param>
		/// <param name="overwriteExisting">Whether to overwrite the value of the destination attribute.</param>
		/// <returns>The <see cref="XmlNode"/> describing the node being copied.</returns>
		public static XmlNode CopyAttribute(this XmlNode instance, XmlNode source, string name, bool overwriteExisting){
			instance.ThrowIfNull("instance");
			source.ThrowIfNull("source");
			name.ThrowIfNull("name");
			if(name.StartsWith("@")){
				name = name.Substring(1);
			}
			if(overwriteExisting || !instance.NodeExists("@"+name)){
				if(source.NodeExists("@"+name)){
					instance.Attributes.Append(instance.OwnerDocument.CreateAttribute(name));
					instance.SelectSingleNode("@"+name).InnerText = source.SelectSingleNode("@"+name).InnerText;
				}
				else{
					instance.Attributes.RemoveNamedItem(name);
				}
			}
			return instance;
		}
		/// <summary>
		/// Copies an attribute to the specified <see cref="XmlNode"/>. Overwrites the value of the destination attribute.
		/// </summary>
		/// <param name="instance">The <see cref="XmlNode"/> to copy the attribute to.</param>
		/// <param name="source">The <see cref="XmlNode"/> to copy the attribute from.</param>
		/// <param name="name">The name of the attribute to copy.</param>
		/// <returns>The <see cref="XmlNode"/> describing the node being copied.</returns>
		public static XmlNode CopyAttribute(this XmlNode instance, XmlNode source, string name){
			instance.ThrowIfNull("instance");
			source.ThrowIfNull("source");
			name.ThrowIfNull("name");
			return instance.CopyAttribute(source, name, true);
		}
		/// <summary>
		/// Copies the attributes from a source <see cref="XmlNode"/> to the specified <see cref="XmlNode"/>.
		/// </summary>
		/// <param name="instance">The <see cref="XmlNode"/> to copy the attributes to.</param>
		/// <param name="source">The <see cref="XmlNode"/> to copy the attributes from.</param>
		/// <param name="overwriteExisting">Whether to overwrite the values of the destination attributes.</param>
		/// <returns>The <see cref="XmlNode"/> describing the node being copied.</returns>
		public static XmlNode CopyAttributes(this XmlNode instance, XmlNode source, bool overwriteExisting){
			instance.ThrowIfNull("instance");
			source.ThrowIfNull("source");
			if(source.Attributes != null){
				foreach(XmlAttribute xmlAttribute in source.Attributes){
					instance.CopyAttribute(source, xmlAttribute.LocalName, overwriteExisting);
				}
			}
			return instance;
		}
		/// <summary>
		/// Copies the attributes from a source <see cref="XmlNode"/> to the specified <see cref="XmlNode"/>. Overwrites the values of the destination attributes.
		/// </summary>
		/// <param name="instance">The <see cref="XmlNode"/> to copy the attributes to.</param>
		/// <param name="source">The <see cref="XmlNode"/> to copy the attributes from.</param>
		/// <returns>The <see cref="XmlNode"/> describing the node being copied.</returns>
		public static XmlNode CopyAttributes(this XmlNode instance, XmlNode source){
			instance.ThrowIfNull("instance");
			source.ThrowIfNull("source");
			return instance.CopyAttributes(source, true);
		}
		/// <summary>
		/// Sets an attribute value of the specified <see cref="XmlNode"/>.
		/// </summary>
		/// <param name="instance">The <see cref="XmlNode"/> to set.</param>
		/// <param name="name">The name of the attribute to set.</param>
		/// <param name="value">The value to set the attribute to.</param>
		/// <returns>The <see cref="XmlNode"/> describing the node being set.</returns>
		public static XmlNode SetAttribute(this XmlNode instance, string name, float value){
			instance.ThrowIfNull("instance");
			name.ThrowIfNull("name");
			return instance.SetAttribute(name, value.ToString(CultureInfo.InvariantCulture));
		}
		/// <summary>
		/// Sets an attribute value of the specified <see cref="XmlNode"/>.
		/// </summary>
		/// <param name="instance">The <see cref="XmlNode"/> to set.</param>
		/// <param name="name">The name of the attribute to set.</param>
		/// <param name="value">The value to set the attribute to.</param>
		/// <returns>The <see cref="XmlNode"/> describing the node being set.</returns>
		public static XmlNode SetAttribute(this XmlNode instance, string name, string value){
			instance.ThrowIfNull("instance");
			name.ThrowIfNull("name");
			name = name.Trim();
			if(name == ""){
				throw new System.ArgumentException("name cannot be an empty string or a string consisting only of whitespace");
			}
			if(name.StartsWith("@")){
				name = name.Substring(1);
			}
			if(value == null || value == ""){
				if(instance.NodeExists("@"+name)){
					instance.Attributes.RemoveNamedItem(name);
				}
			}
			else{
				if(!instance.NodeExists("@"+name)){
					instance.Attributes.Append(instance.OwnerDocument.CreateAttribute(name));
				}
				instance.SelectSingleNode("@"+name).InnerText = value;
			}
			return instance;
		}
		/// <summary>
		/// Sets an element value of the specified <see cref="XmlNode"/>.
		/// </summary>
		/// <param name="instance">The <see cref="XmlNode"/> to set.</param>
		/// <param name="name">The name of the element to set.</param>
		/// <param name="value">The value to set the element to.</param>
		/// <returns>The <see cref="XmlNode"/> describing the node being set.</returns>
		public static XmlNode SetElement(this XmlNode instance, string name, string value){
			instance.ThrowIfNull("instance");
			name.ThrowIfNull("name");
			name = name.Trim();
			if(name == ""){
				throw new System.ArgumentException("name cannot be an empty string or a string consisting only of whitespace");
			}
			if(name.StartsWith("@")){
				throw new XmlException("Attribute name supplied when element name was expected: "+name);
			}
			if(value == null || value == ""){
				foreach(XmlNode xmlNodeDescendant in instance.SelectNodes(name)){
					xmlNodeDescendant.Delete();
				}
			}
			else{
				while(instance.SelectNodes(name).Count > 1){
					instance.SelectSingleNode(name).Delete();
				}
				if(instance.SelectNodes(name).Count == 1){
					instance.SelectSingleNode(name).Attributes.RemoveAll();
					instance.SelectSingleNode(name).InnerText = value;
				}
				else{
					instance.AppendChild("<"+name+"></"+name+">").InnerText = value;
				}
			}
			return instance;
		}
		/// <summary>
		/// Sets the local name of the specified <see cref="XmlNode"/>.
		/// </summary>
		/// <param name="instance">The <see cref="XmlNode"/> to the set local name of.</param>
		/// <param name="localName">The local name to set the instance to.</param>
		/// <returns>The <see cref="XmlNode"/> describing the node with the new local name.</returns>
		public static XmlNode SetLocalName(this XmlNode instance, string localName){
			instance.ThrowIfNull("instance");
			localName.ThrowIfNull("localName");
			if(instance.NodeType == XmlNodeType.Element){
				XmlElement oldElement = (XmlElement)instance;
				XmlElement newElement = instance.OwnerDocument.CreateElement(localName, instance.OwnerDocument.NamespaceURI);
				while(oldElement.HasAttributes){
					newElement.SetAttributeNode(oldElement.RemoveAttributeNode(oldElement.Attributes[0]));
				}
				while(oldElement.HasChildNodes){
					newElement.AppendChild(oldElement.FirstChild);
				}
				if(oldElement.ParentNode != null){
					if(oldElement.ParentNode is XmlDocument){
						throw new XmlException("Cannot set LocalName on the root node of the XmlDocument.");
					}
					oldElement.ParentNode.ReplaceChild(newElement, oldElement);
				}
				return newElement;
			}
			return null;
		}
		/// <summary>
		/// Sets an inner text value of the specified <see cref="XmlNode"/>.
		/// </summary>
		/// <param name="instance">The <see cref="XmlNode"/> to set.</param>
		/// <param name="xpath">The XPath to use to set the value.</param>
		/// <param name="value">The<see cref="XmlNode"/> to set the</param>
		/// <returns>The <see cref="XmlNode"/> describing the node being set.</returns>
		public static XmlNode SetInnerText(this XmlNode instance, string xpath, string value){
			instance.ThrowIfNull("instance");
			xpath.ThrowIfNull("xpath");
			value.ThrowIfNull("value");
			XmlNode childNode = instance.CreateNode(xpath);
			if(childNode != null){
				childNode.InnerText = value;
			}
			return childNode;
		}
		/// <summary>
		/// Sets an internal XML value of the specified <see cref="XmlNode"/>.
		/// </summary>
		/// <param name="instance">The <see cref="XmlNode"/> to set.</param>
		/// <param name="xpath">The XPath to use to set the value.</param>
		/// <param name="value">The<see cref="XmlNode"/> to set the</param>
		/// <returns>The <see cref="XmlNode"/> describing the node being set.</returns>
		public static XmlNode SetInnerXml(this XmlNode instance, string xpath, string value){
			instance.ThrowIfNull("instance");
			xpath.ThrowIfNull("xpath");
			value.ThrowIfNull("value");
			XmlNode childNode = instance.CreateNode(xpath);
			if(childNode != null){
				childNode.InnerXml = value;
			}
			return childNode;
		}
		/// <summary>
		/// Creates a new node of the specified node in the specified <see cref="XmlNode"/>.
		/// </summary>
		/// <remarks>
		/// This method cannot create a new attribute and append it to an attribute collection.
		/// </remarks>
		/// <param name="instance">The <see cref="XmlNode"/> to create the new node in.</param>
		/// <param name="xpath">The XPath to use to create the new node.</param>
		/// <returns>The <see cref="XmlNode"/> corresponding to the newly created node.</returns>
		static XmlNode CreateNode(this XmlNode instance, string xpath){
			instance.ThrowIfNull("instance");
			xpath.ThrowIfNull("xpath");
			XmlNode newNode = null;
			if(xpath == ""){
				throw new System.ArgumentException("XPath cannot be an empty string.", "xpath");
			}
			string[] xpathParts = xpath.Split('/');
			xpath ="";
			for(int i = 0;i < xpathParts.Length;i++){
				string xpathPart = xpathParts[i].Trim();
				if(xpathPart == ""){
					throw new System.ArgumentException("A portion of the XPath contains an empty string at \""+xpath+"\".", "xpath");
				}
				string xpathPrev = xpath;
				if(xpath != ""){
					xpath += "/";
				}
				xpath += xpathPart;
				if(xpathPart.IsMatchRegex(@"(^@)(.*)$")){
					XmlAttribute xmlAttribute = instance.OwnerDocument.CreateAttribute(xpathPart.ReplaceRegex(@"(^@)(.*)$", "$2"));
					if(xpathPrev == ""){
						newNode = instance.Attributes.Append(xmlAttribute);
					}
					else{
						newNode = instance.SelectSingleNode(xpathPrev).Attributes.Append(xmlAttribute);
					}
				}
				else{
					string nodePath = xpathPart.ReplaceRegex(@"^(.*)(\[)(\d+)(\])$", "$1");
					string nodeXml = "<"+nodePath+"></"+nodePath+">";
					if(xpathPart.IsMatchRegex(@"^(.*)(\[)(\d+)(\])$")){
						int rank = xpathPart.ReplaceRegex(@"^(.*)(\[)(\d+)(\])$", "$3").ToInt();
						if(xpathPrev == ""){
							while(instance.SelectNodes(nodePath).Count < rank){
								instance.AppendChild(nodeXml);
							}
							newNode = instance.SelectSingleNode(nodePath+"["+rank+"]");
						}
						else{
							while(instance.SelectNodes(xpathPrev+"/"+nodePath).Count < rank){
								instance.SelectSingleNode(xpathPrev).AppendChild(nodeXml);
							}
							newNode = instance.SelectSingleNode(xpathPrev+"/"+nodePath+"["+rank+"]");
						}
					}
					else{
						if(xpathPrev == ""){
							int count = instance.SelectNodes(xpathPart).Count;
							if(count == 0){
								newNode = instance.AppendChild(nodeXml);
							}
							else if(count == 1){
								newNode = instance.SelectSingleNode(xpathPart);
							}
							else{
								throw new XPathException("Creation in list with more than one item is not supported.");
							}
						}
						else{
							int count = instance.SelectSingleNode(xpathPrev).SelectNodes(xpathPart).Count;
							if(count == 0){
								newNode = instance.SelectSingleNode(xpathPrev).AppendChild(nodeXml);
							}
							else if(count == 1){
								newNode = instance.SelectSingleNode(xpathPrev).SelectSingleNode(xpathPart);
							}
							else{
								throw new XPathException("Creation in list with more than one item is not supported.");
							}
						}
					}
				}
			}
			return newNode;
		}
		/// <summary>
		/// Removes all child nodes of the specified <see cref="XmlNode"/>.
		/// </summary>
		/// <param name="instance">The <see cref="XmlNode"/> whose children should be removed.</param>
		/// <returns>The modified <see cref="XmlNode"/>.</returns>
		public static XmlNode RemoveChildren(this XmlNode instance){
			instance.ThrowIfNull("instance");
			while(instance.FirstChild != null){
				instance.RemoveChild(instance.FirstChild);
			}
			return instance;
		}
		/// <summary>
		/// Deletes the specified <see cref="XmlNode"/>.
		/// </summary>
		/// <param name="instance">The <see cref="XmlNode"/> to delete.</param>
		public static void Delete(this XmlNode instance){
			if(instance != null){
				if(instance.NodeType == XmlNodeType.Attribute){
					((XmlAttribute)instance).OwnerElement.Attributes.Remove((XmlAttribute)instance);
				}
				else if(instance.ParentNode != null){
					instance.ParentNode.RemoveChild(instance);
				}
			}
		}
		/// <summary>
		/// Deletes all instances of a node located in the given node using the given XPath.
		/// </summary>
		/// <param name="instance">The <see cref="XmlNode"/> to search in.</param>
		/// <param name="xpath">The XPath of the node to delete.</param>
		/// <param name="deleteEmptyAncestors">Whether to delete any empty ancestors of the specified node.</param>
		public static void DeleteNodes(this XmlNode instance, string xpath, bool deleteEmptyAncestors = false){
			instance.ThrowIfNull("instance");
			xpath.ThrowIfNullOrEmpty("xpath");
			string deletionNodeName;
			int separatorIndex = xpath.LastIndexOf("/");
			if(separatorIndex < 0){
				deletionNodeName = xpath.Trim();
				xpath = "";
			}
			else{
				deletionNodeName = xpath.Substring(separatorIndex+1).Trim();
				xpath = xpath.Substring(0, separatorIndex).Trim();
			}
			if(deletionNodeName != ""){
				if(xpath != ""){
					foreach(XmlNode xmlNodeParent in instance.SelectNodes(xpath)){
						xmlNodeParent.Delete(deletionNodeName);
						if(deleteEmptyAncestors){
							XmlNode xmlNodeNext;
							for(XmlNode xmlNode = xmlNodeParent;xmlNode != null;xmlNode = xmlNodeNext){
								xmlNodeNext = xmlNode.ParentNode;
								if(xmlNode.Attributes.Count == 0 && xmlNode.ChildNodes.Count == 0 && xmlNode.ParentNode != null){
									xmlNode.ParentNode.RemoveChild(xmlNode);
								}
								else{
									break;
								}
							}
						}
					}
				}
				else{
					instance.Delete(deletionNodeName);
				}
			}
		}
		/// <summary>
		/// Deletes all instances of a node located in the given node using the given XPath.
		/// </summary>
		/// <param name="instance">The <see cref="XmlNode"/> to search in.</param>
		/// <param name="xpath">The XPath of the node to delete.</param>
		static void Delete(this XmlNode instance, string xpath){
			instance.ThrowIfNull("instance");
			xpath.ThrowIfNullOrEmpty("instance");
			if(instance.SelectSingleNode(xpath) != null){
				if(instance.SelectSingleNode(xpath).NodeType == XmlNodeType.Attribute){
					instance.Attributes.Remove((XmlAttribute)instance.SelectSingleNode(xpath));
				}
				else{
					XmlNodeList xmlNodeList = instance.SelectNodes(xpath);
					if(xmlNodeList.Count == 1 && xmlNodeList[0].ParentNode == null){
						throw new System.ArgumentException("The XPath cannot resolve to the root node.", "xpath");
					}
					foreach(XmlNode xmlNodeToDelete in xmlNodeList){
						xmlNodeToDelete.ParentNode.RemoveChild(xmlNodeToDelete);
					}
				}
			}
		}
		/// <summary>
		/// Removes all interactivity from a piece of media.
		/// </summary>
		/// <param name="instance">The root <see cref="XmlNode"/> of the interactive media element to made non-interactive.</param>
		/// <param name="recursive">Whether to recursively remove the interactivity from descendants.</param>
		/// <returns>The modified <see cref="XmlNode"/>.</returns>
		public static XmlNode RemoveInteractivity(this XmlNode instance, bool recursive){
			instance.ThrowIfNull("instance");
			if(instance.LocalName == "media"){
				instance.SetAttribute("auto_start", "false");
				instance.SetAttribute("print", "false");
				instance.SetAttribute("show_controls", "false");
				instance.SetAttribute("zoomable", "false");
				foreach(XmlNode xmlNodeDescendant in instance.SelectNodes("control")){
					if(ControlUtilities.IsInteractiveType(xmlNodeDescendant, true)){
						if(xmlNodeDescendant.GetString("@visibility") != "always"
						|| !xmlNodeDescendant.SelectSingleNode("defaultImage/media").IsDisplayableMedia()){
							xmlNodeDescendant.Delete();
						}
					}
					else if(xmlNodeDescendant.GetString("@type") == "magnifier"){
						xmlNodeDescendant.SetAttribute("zoom_image_animation", "show_at_start");
						xmlNodeDescendant.SetAttribute("zoom_delay_time", "0");
						xmlNodeDescendant.SetAttribute("zoom_time", "0");
						xmlNodeDescendant.SetAttribute("zoom_border_time", "0");
					}
				}
			}
			if(recursive){
				foreach(XmlNode xmlNodeChild in instance.ChildNodes){
					xmlNodeChild.RemoveInteractivity(recursive);
				}
			}
			return instance;
		}
		/// <summary>
		/// Normalizes the specified question for easier influence on a multiple choice knowledge check.
		/// </summary>
		/// <param name="instance">The question to be normalized.</param>
		/// <returns>The modified <see cref="XmlNode"/>.</returns>
		public static XmlNode NormalizeQuestion(this XmlNode instance){
			instance.ThrowIfNull("instance");
			// Move media elements to the top of the question element so they don't get hidden
			if(instance.SelectSingleNode("media") != null){
				instance.InsertBefore(instance.SelectSingleNode("media"), instance.FirstChild);
			}
			if(instance.SelectSingleNode("remediation/media") != null){
				instance.SelectSingleNode("remediation").InsertBefore(instance.SelectSingleNode("remediation/media"), instance.SelectSingleNode("remediation").FirstChild);
			}
			return instance;
		}
		/// <summary>
		/// Normalizes the specified zonepop popup to move any media to the end of the node to avoid wackiness with glossary tooltips.
		/// </summary>
		/// <param name="instance">The zonepop popup to be normalized.</param>
		/// <returns>The modified <see cref="XmlNode"/>.</returns>
		public static XmlNode NormalizeZonepopPopup(this XmlNode instance){
			instance.ThrowIfNull("instance");
			List<XmlNode> xmlNodeContent = new List<XmlNode>();
			List<XmlNode> xmlNodeModifiable = new List<XmlNode>();
			foreach(XmlNode xmlNodeChild in instance.ChildNodes){
				if(xmlNodeChild.LocalName == "media"){
					xmlNodeContent.Add(xmlNodeChild);
				}
				else{
					xmlNodeModifiable.Add(xmlNodeChild);
				}
			}
			instance.RemoveChildren();
			foreach(XmlNode xmlNodeChild in xmlNodeModifiable){
				instance.AppendChild(xmlNodeChild);
			}
			foreach(XmlNode xmlNodeChild in xmlNodeContent){
				instance.AppendChild(xmlNodeChild);
			}
			return instance;
		}
		/// <summary>
		/// Sanitizes an <see cref="XmlNode"/> that represents static content by removing inappropriate children.
		/// Have learning be enabled.
		/// </summary>
		/// <param name="instance">The <see cref="XmlNode"/> to sanitize.</param>
		/// <param name="showArSkills">Whether to allow showing AR skills.</param>
		/// <returns>The sanitized <see cref="XmlNode"/>.</returns>
		public static XmlNode AdjustContent(this XmlNode instance, bool showArSkills){
			instance.ThrowIfNull("instance");
			if(!instance.IsDocumentTypeLapToc()){
				if(instance.IsDocumentTypeSoa()){
					if(instance.IsDocumentHeaderTypeSkill() || instance.IsDocumentHeaderTypeActivity()){
						foreach(XmlNode xmlNodePage in instance.SelectNodes("page")){
							xmlNodePage.AdjustContent(showArSkills);
						}
					}
				}
				else if(instance.LocalName == "page" && !showArSkills){
					foreach(XmlNode xmlNodeBranch in instance.SelectNodes("branch")){
						if(xmlNodeBranch.NodeExists("content") && xmlNodeBranch.NodeExists("content[1]/media")
							 && xmlNodeBranch.GetString("content[1]/media[1]/@type") == "qr")
						{
							instance.RemoveChild(xmlNodeBranch);
						}
					}
				}
			}
			return instance;
		}
		/// <summary>
		/// Gets the XPath location indicator of the specified <see cref="XmlNode"/>.
		/// </summary>
		/// <param name="instance">The <see cref="XmlNode"/> to get the XPath of.</param>
		/// <param name="includeSiblingIndex">Whether to include the sibling index of each node in the resulting XPath.</param>
		/// <returns>A <see cref="string"/> containing the the XPath location indicator of the specified <see cref="XmlNode"/>.</returns>
		public static string GetXpath(this XmlNode instance, bool includeSiblingIndex = false){
			instance.ThrowIfNull("instance");
			string xpath = "";
			for(;instance != null && instance.NodeType != XmlNodeType.Document;instance = instance.ParentNode){
				if(instance.NodeType == XmlNodeType.Attribute){
					xpath = "/@"+instance.LocalName+xpath;
				}
				else{
					xpath = "/"+instance.LocalName+(includeSiblingIndex ? "["+(instance.NodeIndexOfType()+1)+"]" : "")+xpath;
				}
			}
			if(xpath != ""){
				xpath = xpath.Substring(1);
			}
			return xpath;
		}
		/// <summary>
		/// Gets the value of the ID attribute of the specified <see cref="XmlNode"/>.
		/// </summary>
		/// <param name="instance">The <see cref="XmlNode"/> get the ID attribute of.</param>
		/// <returns>A <see cref="string"/> containing the value of the ID attribute of the specified <see cref="XmlNode"/>.</returns>
		public static string GetIdAttribute(this XmlNode instance){
			instance.ThrowIfNull("instance");
			string id = instance.GetString("@ID");
			if(id == ""){
				id = "no_id_"+instance.NodeIndex();
			}
			return id;
		}
		/// <summary>
		/// Gets all the questions that should be asked from a specified collection of them.
		/// </summary>
		/// <remarks>
		/// If <c>@questionsMaxToAsk</c> is specified, that number is asked. Else, if default randomization is enabled
		/// ( <c>@randomized</c> is set to <c>true</c> -- which it is by default), then a set of questions number equal
		/// to the total number of questions in the set are randomized and output.
		/// For any other case, the entire questions list is output in the original order.
		/// </remarks>
		/// <param name="instance">Instance on which to call the method.</param>
		/// <returns>All questions that should be asked from the specified question set.</returns>
		public static List<XmlNode> GetQuestionsToAsk(this XmlNode instance){
			instance.ThrowIfNull("instance");
			List <XmlNode> selectedQuestions = new List<XmlNode>();
			int numberOfQuestionsToAsk;
			// Stores questions into a list.
			foreach(XmlNode xmlNode in instance.SelectNodes("question")){
				selectedQuestions.Add(xmlNode);
			}
			// Shuffles question if randomization is enabled or a set number of questions should be asked.
			if(instance.GetBool("@randomized", true) && !PlatformSettings.knowledgeCheckDebugMode){
				selectedQuestions.Shuffle();
			}
			numberOfQuestionsToAsk = selectedQuestions.Count;
			if(!PlatformSettings.knowledgeCheckDebugMode){
				numberOfQuestionsToAsk = Mathf.Min(numberOfQuestionsToAsk, instance.GetInt("@questionsMaxToAsk", numberOfQuestionsToAsk));
			}
			while(selectedQuestions.Count > numberOfQuestionsToAsk){
				selectedQuestions.RemoveAt(0);
			}
			// Normalize multiple choice knowledge checks for easier processing
			if(instance.DocumentRoot().IsDocumentTypeMultipleChoice()){
				foreach(XmlNode xmlNodeQuestionToAsk in selectedQuestions){
					xmlNodeQuestionToAsk.NormalizeQuestion();
				}
			}
			return selectedQuestions;
		}
		/// <summary>
		/// Gets all the questions that should be asked from a specified collection of them at the given indices.
		/// </summary>
		/// <param name="instance">Instance on which to call the method.</param>
		/// <param name="indices">The question indices to retrieve.</param>
		/// <returns>The questions to ask from the specified question set at the specified indices.</returns>
		public static List<XmlNode> GetQuestionsToAsk(this XmlNode instance, List<int> indices){
			List <XmlNode> selectedQuestions = new List<XmlNode>();
			XmlNodeList xmlNodeQuestions = instance.SelectNodes("question");
			foreach(int index in indices){
				if(index >= 0 && index < xmlNodeQuestions.Count){
					selectedQuestions.Add(xmlNodeQuestions[index]);
				}
				else{
					Debug.LogError("Invalid question index: "+index);
				}
			}
			return selectedQuestions;
		}
		/// <summary>
		/// Gets an attribute value of the specified <see cref="XmlNode"/> via the specified XPath.
		/// </summary>
		/// <typeparam name="T">The type of the attribute to get.</typeparam>
		/// <param name="instance">The <see cref="XmlNode"/> to get from.</param>
		/// <param name="xpath">The XPath to get from.</param>
		/// <returns>A <see cref="bool"/> containing attribute value of the specified <see cref="XmlNode"/> via the specified XPath.</returns>
		public static T Get<T>(this XmlNode instance, string xpath){
			instance.ThrowIfNull("instance");
			xpath.ThrowIfNull("xpath");
			switch(typeof(T)){
				case var _ when typeof(T) == typeof(bool):
					return (T)System.Convert.ChangeType(instance.GetBool(xpath), typeof(T));
				case var _ when typeof(T) == typeof(Color):
					return (T)System.Convert.ChangeType(instance.GetColor(xpath), typeof(T));
				case var _ when typeof(T) == typeof(double):
					return (T)System.Convert.ChangeType(instance.GetDouble(xpath), typeof(T));
				case var _ when typeof(T) == typeof(float):
					return (T)System.Convert.ChangeType(instance.GetFloat(xpath), typeof(T));
				case var _ when typeof(T) == typeof(int):
					return (T)System.Convert.ChangeType(instance.GetInt(xpath), typeof(T));
				case var _ when typeof(T) == typeof(uint):
					return (T)System.Convert.ChangeType(instance.GetUint(xpath), typeof(T));
				case var _ when typeof(T) == typeof(Quaternion):
					return (T)System.Convert.ChangeType(instance.GetQuaternion(xpath), typeof(T));
				case var _ when typeof(T) == typeof(Rect):
					return (T)System.Convert.ChangeType(instance.GetRect(xpath), typeof(T));
				case var _ when typeof(T) == typeof(RectOffset):
					return (T)System.Convert.ChangeType(instance.GetRectOffset(xpath), typeof(T));
				case var _ when typeof(T) == typeof(string):
					return (T)System.Convert.ChangeType(instance.GetString(xpath), typeof(T));
				case var _ when typeof(T) == typeof(Vector2):
					return (T)System.Convert.ChangeType(instance.GetVector2(xpath), typeof(T));
				case var _ when typeof(T) == typeof(Vector3):
					return (T)System.Convert.ChangeType(instance.GetVector3(xpath), typeof(T));
				case var _ when typeof(T) == typeof(Vector4):
					return (T)System.Convert.ChangeType(instance.GetVector4(xpath), typeof(T));
			}
			throw new XmlException("Unrecognized type. Cannot retrieve value of type: \""+typeof(T).Name+"\" from XML.");
		}
		/// <summary>
		/// Gets a <see cref="bool"/> attribute value of the specified <see cref="XmlNode"/> via the specified XPath.
		/// </summary>
		/// <param name="instance">The <see cref="XmlNode"/> to get from.</param>
		/// <param name="xpath">The XPath to get from.</param>
		/// <returns>A <see cref="bool"/> containing attribute value of the specified <see cref="XmlNode"/> via the specified XPath.</returns>
		public static bool GetBool(this XmlNode instance, string xpath){
			return instance.GetBool(xpath, false);
		}
		/// <summary>
		/// Gets a <see cref="bool"/> attribute value of the specified <see cref="XmlNode"/> via the specified XPath.
		/// </summary>
		/// <param name="instance">The <see cref="XmlNode"/> to get from.</param>
		/// <param name="xpath">The XPath to get from.</param>
		/// <param name="defaultValue">The default value to fall back to.</param>
		/// <returns>A <see cref="bool"/> containing attribute value of the specified <see cref="XmlNode"/> via the specified XPath.</returns>
		public static bool GetBool(this XmlNode instance, string xpath, bool defaultValue){
			instance.ThrowIfNull("instance");
			xpath.ThrowIfNull("xpath");
			XmlNode childNode = instance.SelectSingleNode(xpath);
			if(childNode != null && childNode.InnerText != null){
				return childNode.InnerText == "true";
			}
			return defaultValue;
		}
		/// <summary>
		/// Gets a <see cref="string"/> attribute value of the specified <see cref="XmlNode"/> via the specified XPath.
		/// </summary>
		/// <param name="instance">The <see cref="XmlNode"/> to get from.</param>
		/// <param name="xpath">The XPath to get from.</param>
		/// <returns>A <see cref="string"/> containing attribute value of the specified <see cref="XmlNode"/> via the specified XPath.</returns>
		public static string GetString(this XmlNode instance, string xpath){
			return instance.GetString(xpath, "");
		}
		/// <summary>
		/// Gets a <see cref="string"/> attribute value of the specified <see cref="XmlNode"/> via the specified XPath.
		/// </summary>
		/// <param name="instance">The <see cref="XmlNode"/> to get from.</param>
		/// <param name="xpath">The XPath to get from.</param>
		/// <param name="defaultValue">The default value to fall back to.</param>
		/// <returns>A <see cref="string"/> containing attribute value of the specified <see cref="XmlNode"/> via the specified XPath.</returns>
		public static string GetString(this XmlNode instance, string xpath, string defaultValue){
			instance.ThrowIfNull("instance");
			xpath.ThrowIfNull("xpath");
			XmlNode childNode = instance.SelectSingleNode(xpath);
			return childNode != null && childNode.InnerText != null ? childNode.InnerText : defaultValue;
		}
		/// <summary>
		/// Gets ths outer XML of the first node returned by the specified XPath.
		/// </summary>
		/// <param name="instance">The <see cref="XmlNode"/> to get from.</param>
		/// <param name="xpath">The XPath to get from.</param>
		/// <returns>A <see cref="string"/> containing the outer XML of the first node returned by the specified XPath.</returns>
		public static string GetOuterXml(this XmlNode instance, string xpath){
			instance.ThrowIfNull("instance");
			xpath.ThrowIfNull("xpath");
			XmlNode childNode = instance.SelectSingleNode(xpath);
			return childNode != null ? childNode.OuterXml : "";
		}
		/// <summary>
		/// Gets ths inner XML of the first node returned by the specified XPath.
		/// </summary>
		/// <param name="instance">The <see cref="XmlNode"/> to get from.</param>
		/// <param name="xpath">The XPath to get from.</param>
		/// <returns>A <see cref="string"/> containing the inner XML of the first node returned by the specified XPath.</returns>
		public static string GetInnerXml(this XmlNode instance, string xpath){
			instance.ThrowIfNull("instance");
			xpath.ThrowIfNull("xpath");
			XmlNode childNode = instance.SelectSingleNode(xpath);
			return childNode != null ? childNode.InnerXml : "";
		}
		/// <summary>
		/// Gets a <see cref="double"/> attribute value of the specified <see cref="XmlNode"/> via the specified XPath.
		/// </summary>
		/// <param name="instance">The <see cref="XmlNode"/> to get from.</param>
		/// <param name="xpath">The XPath to get from.</param>
		/// <returns>A <see cref="string"/> containing attribute value of the specified <see cref="XmlNode"/> via the specified XPath.</returns>
		public static double GetDouble(this XmlNode instance, string xpath){
			return instance.GetDouble(xpath, 0);
		}
		/// <summary>
		/// Gets a <see cref="double"/> attribute value of the specified <see cref="XmlNode"/> via the specified XPath.
		/// </summary>
		/// <param name="instance">The <see cref="XmlNode"/> to get from.</param>
		/// <param name="xpath">The XPath to get from.</param>
		/// <param name="defaultValue">The default value to fall back to.</param>
		/// <returns>A <see cref="double"/> containing attribute value of the specified <see cref="XmlNode"/> via the specified XPath.</returns>
		public static double GetDouble(this XmlNode instance, string xpath, double defaultValue){
			instance.ThrowIfNull("instance");
			xpath.ThrowIfNull("xpath");
			XmlNode childNode = instance.SelectSingleNode(xpath);
			if(childNode != null && childNode.InnerText != null){
				double doubleValue;
				if(double.TryParse(childNode.InnerText, NumberStyles.Any, CultureInfo.InvariantCulture, out doubleValue)){
					return doubleValue;
				}
				return 0;
			}
			return defaultValue;
		}
		/// <summary>
		/// Gets a <see cref="float"/> attribute value of the specified <see cref="XmlNode"/> via the specified XPath.
		/// </summary>
		/// <param name="instance">The <see cref="XmlNode"/> to get from.</param>
		/// <param name="xpath">The XPath to get from.</param>
		/// <returns>A <see cref="float"/> containing attribute value of the specified <see cref="XmlNode"/> via the specified XPath.</returns>
		public static float GetFloat(this XmlNode instance, string xpath){
			return instance.GetFloat(xpath, 0);
		}
		/// <summary>
		/// Gets a <see cref="float"/> attribute value of the specified <see cref="XmlNode"/> via the specified XPath.
		/// </summary>
		/// <param name="instance">The <see cref="XmlNode"/> to get from.</param>
		/// <param name="xpath">The XPath to get from.</param>
		/// <param name="defaultValue">The default value to fall back to.</param>
		/// <returns>A <see cref="float"/> containing attribute value of the specified <see cref="XmlNode"/> via the specified XPath.</returns>
		public static float GetFloat(this XmlNode instance, string xpath, float defaultValue){
			instance.ThrowIfNull("instance");
			xpath.ThrowIfNull("xpath");
			XmlNode childNode = instance.SelectSingleNode(xpath);
			if(childNode != null && childNode.InnerText != null){
				float floatValue;
				if(float.TryParse(childNode.InnerText, NumberStyles.Any, CultureInfo.InvariantCulture, out floatValue)){
					return floatValue;
				}
				return 0;
			}
			return defaultValue;
		}
		/// <summary>
		/// Gets an <see cref="int"/> attribute value of the specified <see cref="XmlNode"/> via the specified XPath.
		/// </summary>
		/// <param name="instance">The <see cref="XmlNode"/> to get from.</param>
		/// <param name="xpath">The XPath to get from.</param>
		/// <returns>An <see cref="int"/> containing attribute value of the specified <see cref="XmlNode"/> via the specified XPath.</returns>
		public static int GetInt(this XmlNode instance, string xpath){
			return instance.GetInt(xpath, 0);
		}
		/// <summary>
		/// Gets an <see cref="int"/> attribute value of the specified <see cref="XmlNode"/> via the specified XPath.
		/// </summary>
		/// <param name="instance">The <see cref="XmlNode"/> to get from.</param>
		/// <param name="xpath">The XPath to get from.</param>
		/// <param name="defaultValue">The default value to fall back to.</param>
		/// <returns>An <see cref="int"/> containing attribute value of the specified <see cref="XmlNode"/> via the specified XPath.</returns>
		public static int GetInt(this XmlNode instance, string xpath, int defaultValue){
			instance.ThrowIfNull("instance");
			xpath.ThrowIfNull("xpath");
			float floatValue = instance.GetFloat(xpath, defaultValue);
			if((long)floatValue > int.MaxValue){
				return int.MaxValue;
			}
			if((long)floatValue < int.MinValue){
				return int.MinValue;
			}
			return System.Convert.ToInt32(floatValue);
		}
		/// <summary>
		/// Gets an <see cref="long"/> attribute value of the specified <see cref="XmlNode"/> via the specified XPath.
		/// </summary>
		/// <param name="instance">The <see cref="XmlNode"/> to get from.</param>
		/// <param name="xpath">The XPath to get from.</param>
		/// <returns>A <see cref="long"/> containing attribute value of the specified <see cref="XmlNode"/> via the specified XPath.</returns>
		public static long GetLong(this XmlNode instance, string xpath){
			return instance.GetLong(xpath, 0);
		}
		/// <summary>
		/// Gets an <see cref="long"/> attribute value of the specified <see cref="XmlNode"/> via the specified XPath.
		/// </summary>
		/// <param name="instance">The <see cref="XmlNode"/> to get from.</param>
		/// <param name="xpath">The XPath to get from.</param>
		/// <param name="defaultValue">The default value to fall back to.</param>
		/// <returns>A <see cref="long"/> containing attribute value of the specified <see cref="XmlNode"/> via the specified XPath.</returns>
		public static long GetLong(this XmlNode instance, string xpath, long defaultValue){
			instance.ThrowIfNull("instance");
			xpath.ThrowIfNull("xpath");
			XmlNode childNode = instance.SelectSingleNode(xpath);
			if(childNode != null && childNode.InnerText != null){
				long longValue;
				if(long.TryParse(childNode.InnerText, NumberStyles.Any, CultureInfo.InvariantCulture, out longValue)){
					return longValue;
				}
				return System.Convert.ToInt64(instance.GetFloat(xpath, defaultValue));
			}
			return defaultValue;
		}
		/// <summary>
		/// Gets a <see cref="uint"/> attribute value of the specified <see cref="XmlNode"/> via the specified XPath.
		/// </summary>
		/// <param name="instance">The <see cref="XmlNode"/> to get from.</param>
		/// <param name="xpath">The XPath to get from.</param>
		/// <returns>A <see cref="uint"/> containing attribute value of the specified <see cref="XmlNode"/> via the specified XPath.</returns>
		public static uint GetUint(this XmlNode instance, string xpath){
			return instance.GetUint(xpath, 0);
		}
		/// <summary>
		/// Gets a <see cref="uint"/> attribute value of the specified <see cref="XmlNode"/> via the specified XPath.
		/// </summary>
		/// <param name="instance">The <see cref="XmlNode"/> to get from.</param>
		/// <param name="xpath">The XPath to get from.</param>
		/// <param name="defaultValue">The default value to fall back to.</param>
		/// <returns>A <see cref="uint"/> containing attribute value of the specified <see cref="XmlNode"/> via the specified XPath.</returns>
		public static uint GetUint(this XmlNode instance, string xpath, uint defaultValue){
			instance.ThrowIfNull("instance");
			xpath.ThrowIfNull("xpath");
			XmlNode childNode = instance.SelectSingleNode(xpath);
			if(childNode != null && childNode.InnerText != null){
				uint uintValue;
				if(uint.TryParse(childNode.InnerText, NumberStyles.Any, CultureInfo.InvariantCulture, out uintValue)){
					return uintValue;
				}
				return (uint)instance.GetFloat(xpath, defaultValue);
			}
			return defaultValue;
		}
		/// <summary>
		/// Gets a <see cref="UnityEngine.Color"/> attribute value of the specified <see cref="XmlNode"/> via the specified XPath.
		/// </summary>
		/// <param name="instance">The <see cref="XmlNode"/> to get from.</param>
		/// <param name="xpath">The XPath to get from.</param>
		/// <returns>A <see cref="UnityEngine.Color"/> containing attribute value of the specified <see cref="XmlNode"/> via the specified XPath.</returns>
		public static Color GetColor(this XmlNode instance, string xpath){
			return instance.GetColor(xpath, new Color(1f, 1f, 1f, 1f));
		}
		/// <summary>
		/// Gets a <see cref="UnityEngine.Color"/> attribute value of the specified <see cref="XmlNode"/> via the specified XPath.
		/// </summary>
		/// <param name="instance">The <see cref="XmlNode"/> to get from.</param>
		/// <param name="xpath">The XPath to get from.</param>
		/// <param name="defaultValue">The default value to fall back to.</param>
		/// <returns>A <see cref="UnityEngine.Color"/> containing attribute value of the specified <see cref="XmlNode"/> via the specified XPath.</returns>
		public static Color GetColor(this XmlNode instance, string xpath, Color defaultValue){
			instance.ThrowIfNull("instance");
			xpath.ThrowIfNull("xpath");
			XmlNode childNode = instance.SelectSingleNode(xpath);
			if(childNode != null){
				return defaultValue.SetFromRgb(childNode.InnerText);
			}
			return defaultValue;
		}
		/// <summary>
		/// Gets a <see cref="UnityEngine.Vector2"/> attribute value of the specified <see cref="XmlNode"/> via the specified XPath.
		/// </summary>
		/// <param name="instance">The <see cref="XmlNode"/> to get from.</param>
		/// <param name="xpath">The XPath to get from.</param>
		/// <returns>A <see cref="UnityEngine.Vector2"/> containing attribute value of the specified <see cref="XmlNode"/> via the specified XPath.</returns>
		public static Vector2 GetVector2(this XmlNode instance, string xpath){
			return instance.GetVector2(xpath, new Vector2(0, 0));
		}
		/// <summary>
		/// Gets a <see cref="UnityEngine.Vector2"/> attribute value of the specified <see cref="XmlNode"/> via the specified XPath.
		/// </summary>
		/// <param name="instance">The <see cref="XmlNode"/> to get from.</param>
		/// <param name="xpath">The XPath to get from.</param>
		/// <param name="defaultValue">The default value to fall back to.</param>
		/// <returns>A <see cref="UnityEngine.Vector2"/> containing attribute value of the specified <see cref="XmlNode"/> via the specified XPath.</returns>
		public static Vector2 GetVector2(this XmlNode instance, string xpath, Vector2 defaultValue){
			instance.ThrowIfNull("instance");
			xpath.ThrowIfNull("xpath");
			XmlNode childNode = instance.SelectSingleNode(xpath);
			if(childNode != null){
				defaultValue.x = childNode.GetFloat("x", defaultValue.x);
				defaultValue.y = childNode.GetFloat("y", defaultValue.y);
				return defaultValue;
			}
			return defaultValue;
		}
		/// <summary>
		/// Gets a <see cref="UnityEngine.Vector3"/> attribute value of the specified <see cref="XmlNode"/> via the specified XPath.
		/// </summary>
		/// <param name="instance">The <see cref="XmlNode"/> to get from.</param>
		/// <param name="xpath">The XPath to get from.</param>
		/// <returns>A <see cref="UnityEngine.Vector3"/> containing attribute value of the specified <see cref="XmlNode"/> via the specified XPath.</returns>
		public static Vector3 GetVector3(this XmlNode instance, string xpath){
			return instance.GetVector3(xpath, new Vector3(0, 0, 0));
		}
		/// <summary>
		/// Gets a <see cref="UnityEngine.Vector3"/> attribute value of the specified <see cref="XmlNode"/> via the specified XPath.
		/// </summary>
		/// <param name="instance">The <see cref="XmlNode"/> to get from.</param>
		/// <param name="xpath">The XPath to get from.</param>
		/// <param name="defaultValue">The default value to fall back to.</param>
		/// <returns>A <see cref="UnityEngine.Vector3"/> containing attribute value of the specified <see cref="XmlNode"/> via the specified XPath.</returns>
		public static Vector3 GetVector3(this XmlNode instance, string xpath, Vector3 defaultValue){
			instance.ThrowIfNull("instance");
			xpath.ThrowIfNull("xpath");
			XmlNode childNode = instance.SelectSingleNode(xpath);
			if(childNode != null){
				defaultValue.x = childNode.GetFloat("x", defaultValue.x);
				defaultValue.y = childNode.GetFloat("y", defaultValue.y);
				defaultValue.z = childNode.GetFloat("z", defaultValue.z);
				return defaultValue;
			}
			return defaultValue;
		}
		/// <summary>
		/// Gets a <see cref="UnityEngine.Vector4"/> attribute value of the specified <see cref="XmlNode"/> via the specified XPath.
		/// </summary>
		/// <param name="instance">The <see cref="XmlNode"/> to get from.</param>
		/// <param name="xpath">The XPath to get from.</param>
		/// <returns>A <see cref="UnityEngine.Vector4"/> containing attribute value of the specified <see cref="XmlNode"/> via the specified XPath.</returns>
		public static Vector4 GetVector4(this XmlNode instance, string xpath){
			return instance.GetVector4(xpath, new Vector4(0, 0, 0, 0));
		}
		/// <summary>
		/// Gets a <see cref="UnityEngine.Vector4"/> attribute value of the specified <see cref="XmlNode"/> via the specified XPath.
		/// </summary>
		/// <param name="instance">The <see cref="XmlNode"/> to get from.</param>
		/// <param name="xpath">The XPath to get from.</param>
		/// <param name="defaultValue">The default value to fall back to.</param>
		/// <returns>A <see cref="UnityEngine.Vector4"/> containing attribute value of the specified <see cref="XmlNode"/> via the specified XPath.</returns>
		public static Vector4 GetVector4(this XmlNode instance, string xpath, Vector4 defaultValue){
			instance.ThrowIfNull("instance");
			xpath.ThrowIfNull("xpath");
			XmlNode childNode = instance.SelectSingleNode(xpath);
			if(childNode != null){
				defaultValue.x = childNode.GetFloat("x", defaultValue.x);
				defaultValue.y = childNode.GetFloat("y", defaultValue.y);
				defaultValue.z = childNode.GetFloat("z", defaultValue.z);
				defaultValue.w = childNode.GetFloat("w", defaultValue.w);
				return defaultValue;
			}
			return defaultValue;
		}
		/// <summary>
		/// Gets a <see cref="UnityEngine.Quaternion"/> attribute value of the specified <see cref="XmlNode"/> via the specified XPath.
		/// </summary>
		/// <param name="instance">The <see cref="XmlNode"/> to get from.</param>
		/// <param name="xpath">The XPath to get from.</param>
		/// <returns>A <see cref="UnityEngine.Quaternion"/> containing attribute value of the specified <see cref="XmlNode"/> via the specified XPath.</returns>
		public static Quaternion GetQuaternion(this XmlNode instance, string xpath){
			return instance.GetQuaternion(xpath, new Quaternion(0, 0, 0, 0));
		}
		/// <summary>
		/// Gets a <see cref="UnityEngine.Quaternion"/> attribute value of the specified <see cref="XmlNode"/> via the specified XPath.
		/// </summary>
		/// <param name="instance">The <see cref="XmlNode"/> to get from.</param>
		/// <param name="xpath">The XPath to get from.</param>
		/// <param name="defaultValue">The default value to fall back to.</param>
		/// <returns>A <see cref="UnityEngine.Quaternion"/> containing attribute value of the specified <see cref="XmlNode"/> via the specified XPath.</returns>
		public static Quaternion GetQuaternion(this XmlNode instance, string xpath, Quaternion defaultValue){
			instance.ThrowIfNull("instance");
			xpath.ThrowIfNull("xpath");
			XmlNode childNode = instance.SelectSingleNode(xpath);
			if(childNode != null){
				defaultValue.x = childNode.GetFloat("x", defaultValue.x);
				defaultValue.y = childNode.GetFloat("y", defaultValue.y);
				defaultValue.z = childNode.GetFloat("z", defaultValue.z);
				defaultValue.w = childNode.GetFloat("w", defaultValue.w);
				return defaultValue;
			}
			return defaultValue;
		}
		/// <summary>
		/// Gets a <see cref="UnityEngine.Rect"/> attribute value of the specified <see cref="XmlNode"/> via the specified XPath.
		/// </summary>
		/// <param name="instance">The <see cref="XmlNode"/> to get from.</param>
		/// <param name="xpath">The XPath to get from.</param>
		/// <returns>A <see cref="UnityEngine.Rect"/> containing attribute value of the specified <see cref="XmlNode"/> via the specified XPath.</returns>
		public static Rect GetRect(this XmlNode instance, string xpath){
			return instance.GetRect(xpath, new Rect(0, 0, 0, 0));
		}
		/// <summary>
		/// Gets a <see cref="UnityEngine.Rect"/> attribute value of the specified <see cref="XmlNode"/> via the specified XPath.
		/// </summary>
		/// <param name="instance">The <see cref="XmlNode"/> to get from.</param>
		/// <param name="xpath">The XPath to get from.</param>
		/// <param name="defaultValue">The default value to fall back to.</param>
		/// <returns>A <see cref="UnityEngine.Rect"/> containing attribute value of the specified <see cref="XmlNode"/> via the specified XPath.</returns>
		public static Rect GetRect(this XmlNode instance, string xpath, Rect defaultValue){
			instance.ThrowIfNull("instance");
			xpath.ThrowIfNull("xpath");
			XmlNode childNode = instance.SelectSingleNode(xpath);
			if(childNode != null){
				defaultValue.x = childNode.GetFloat("x", defaultValue.x);
				defaultValue.y = childNode.GetFloat("y", defaultValue.y);
				defaultValue.width = childNode.GetFloat("width", defaultValue.width);
				defaultValue.height = childNode.GetFloat("height", defaultValue.height);
				return defaultValue;
			}
			return defaultValue;
		}
		/// <summary>
		/// Gets a <see cref="UnityEngine.RectOffset"/> attribute value of the specified <see cref="XmlNode"/> via the specified XPath.
		/// </summary>
		/// <param name="instance">The <see cref="XmlNode"/> to get from.</param>
		/// <param name="xpath">The XPath to get from.</param>
		/// <returns>A <see cref="UnityEngine.RectOffset"/> containing attribute value of the specified <see cref="XmlNode"/> via the specified XPath.</returns>
		public static RectOffset GetRectOffset(this XmlNode instance, string xpath){
			return instance.GetRectOffset(xpath, new RectOffset(0, 0, 0, 0));
		}
		/// <summary>
		/// Gets a <see cref="UnityEngine.RectOffset"/> attribute value of the specified <see cref="XmlNode"/> via the specified XPath.
		/// </summary>
		/// <param name="instance">The <see cref="XmlNode"/> to get from.</param>
		/// <param name="xpath">The XPath to get from.</param>
		/// <param name="defaultValue">The default value to fall back to.</param>
		/// <returns>A <see cref="UnityEngine.RectOffset"/> containing attribute value of the specified <see cref="XmlNode"/> via the specified XPath.</returns>
		public static RectOffset GetRectOffset(this XmlNode instance, string xpath, RectOffset defaultValue){
			instance.ThrowIfNull("instance");
			xpath.ThrowIfNull("xpath");
			XmlNode childNode = instance.SelectSingleNode(xpath);
			if(childNode != null){
				defaultValue.left = childNode.GetInt("left", defaultValue.left);
				defaultValue.right = childNode.GetInt("right", defaultValue.right);
				defaultValue.top = childNode.GetInt("top", defaultValue.top);
				defaultValue.bottom = childNode.GetInt("bottom", defaultValue.bottom);
				return defaultValue;
			}
			return defaultValue;
		}
		/// <summary>
		/// Gets the voice corresponding to the given narrator of the given <see cref="XmlNode"/> if it exists,
		/// otherwise uses a fallback voice in the order specified in the documentation.
		/// </summary>
		/// <param name="instance">The <see cref="XmlNode"/> to search.</param>
		/// <param name="narrator">The narrator to search for.</param>
		/// <returns>A <see cref="string"/> containing the voice corresponding to the given narrator of the given <see cref="XmlNode"/>
		/// if it exists, or a fallback voice in the order specified in the documentation.</returns>
		public static string GetVoice(this XmlNode instance, string narrator){
			bool isUsingFallback;
			return instance.GetVoice(narrator, out isUsingFallback);
		}
		/// <summary>
		/// Gets the voice corresponding to the given narrator of the given <see cref="XmlNode"/> if it exists,
		/// otherwise uses a fallback voice in the order specified in the documentation.
		/// </summary>
		/// <param name="instance">The <see cref="XmlNode"/> to search.</param>
		/// <param name="narrator">The narrator to search for.</param>
		/// <param name="isUsingFallback">Whether the voice is the narrator's specific voice or a fallback.</param>
		/// <returns>A <see cref="string"/> containing the voice corresponding to the given narrator of the given <see cref="XmlNode"/>
		/// if it exists, or a fallback voice in the order specified in the documentation.</returns>
		public static string GetVoice(this XmlNode instance, string narrator, out bool isUsingFallback){
			instance.ThrowIfNull("instance");
			narrator.ThrowIfNull("narrator");
			if(narrator == TRANSLATED_CURRICULUM_NARRATOR){// The translated curriculum should never have any speech
				isUsingFallback = false;
				return "";
			}
			XmlNode xmlNodeVoiceExactMatch = null;
			XmlNode xmlNodeVoiceLanguageMatch = null;
			XmlNode xmlNodeVoiceNoLanguage = null;
			XmlNode xmlNodeVoiceWithLanguage = null;
			foreach(XmlNode xmlNodeVoice in instance.SelectNodes("voice")){
				if(xmlNodeVoice.GetString(".") != ""){
					if(xmlNodeVoice.GetString("@narrator") == narrator){// Exact match to the narrator has the highest priority
						xmlNodeVoiceExactMatch = xmlNodeVoice;
						break;
					}
					else if(xmlNodeVoiceLanguageMatch == null && xmlNodeVoice.GetString("@narrator") == "" && LocalizationUtilities.GetLanguageCodeFromFileName(xmlNodeVoice.GetString(".")) == Narrator.GetLanguageCode(narrator)){
						// A narrator-independent voice in the narrator's language has the second-highest priority
						xmlNodeVoiceLanguageMatch = xmlNodeVoice;
					}
					else if(xmlNodeVoiceNoLanguage == null && xmlNodeVoice.GetString("@narrator") == ""){
						// A narrator-independent voice with no language has the third-highest priority
						xmlNodeVoiceNoLanguage = xmlNodeVoice;
					}
					else if(xmlNodeVoiceWithLanguage == null){
						// Any other voice that is non-empty has the fourth-highest priority
						xmlNodeVoiceWithLanguage = xmlNodeVoice;
					}
				}
			}
			if(xmlNodeVoiceExactMatch != null){
				isUsingFallback = false;
				return xmlNodeVoiceExactMatch.GetString(".");
			}
			if(xmlNodeVoiceLanguageMatch != null){
				isUsingFallback = true;
				return xmlNodeVoiceLanguageMatch.GetString(".");
			}
			if(xmlNodeVoiceNoLanguage != null){
				isUsingFallback = true;
				return xmlNodeVoiceNoLanguage.GetString(".");
			}
			if(xmlNodeVoiceWithLanguage != null){
				isUsingFallback = true;
				return xmlNodeVoiceWithLanguage.GetString(".");
			}
			isUsingFallback = false;
			return "";
		}
		/// <summary>
		/// Gets the interaction type of the specified <see cref="XmlNode"/>.
		/// </summary>
		/// <param name="instance">The <see cref="XmlNode"/> to get the type of.</param>
		/// <param name="allowValueOverride">Whether to allow the interaction type to be overridden by the interaction element value if it exists.</param>
		/// <returns>A <see cref="string"/> containing the interaction type of the specified <see cref="XmlNode"/>.</returns>
		public static string GetInteractionType(this XmlNode instance, bool allowValueOverride = true){
			instance.ThrowIfNull("instance");
			return instance.GetString("@interaction_type");
		}
		/// <summary>
		/// Gets the list type of the specified <see cref="XmlNode"/>.
		/// </summary>
		/// <param name="instance">The <see cref="XmlNode"/> to get the type of.</param>
		/// <param name="allowValueOverride">Whether to allow the list type to be overridden by the interaction element value if it exists.</param>
		/// <returns>A <see cref="string"/> containing the list type of the specified <see cref="XmlNode"/>.</returns>
		public static string GetListType(this XmlNode instance, bool allowValueOverride = true){
			instance.ThrowIfNull("instance");
			return instance.GetString("@list_type");
		}
		/// <summary>
		/// Determines if the specified node has accessibility text specified for it.
		/// </summary>
		/// <param name="instance">The node to be checked for text.</param>
		/// <returns>Whether there is any text in the accessibility node as a child of the specified node, is not null, and is not empty.</returns>
		public static bool HasAccessibilityText(this XmlNode instance){
			return instance != null && (instance.GetAccessibilityValueText() != "" || instance.GetAccessibilityLabelText() != "" || instance.GetAccessibilityHintText() != "");
		}
		/// <summary>
		/// Gets the accessibility value text from the specified node.
		/// </summary>
		/// <param name="instance">The node to get the accessibility value text from.</param>
		/// <returns>The <see cref="string"/> representing the accessibility value text of specified node.</returns>
		public static string GetAccessibilityValueText(this XmlNode instance){
			return instance != null ? instance.GetString("accessibility/value/text") : "";
		}
		/// <summary>
		/// Gets the accessibility label text from the specified node.
		/// </summary>
		/// <param name="instance">The node to get the accessibility label text from.</param>
		/// <returns>The <see cref="string"/> representing the accessibility label text of specified node.</returns>
		public static string GetAccessibilityLabelText(this XmlNode instance){
			return instance != null ? instance.GetString("accessibility/label/text") : "";
		}
		/// <summary>
		/// Gets the accessibility hint text from the specified node.
		/// </summary>
		/// <param name="instance">The node to get the accessibility hint text from.</param>
		/// <returns>The <see cref="string"/> representing the accessibility hint text of specified node.</returns>
		public static string GetAccessibilityHintText(this XmlNode instance){
			return instance != null ? instance.GetString("accessibility/hint/text") : "";
		}
		/// <summary>
		/// Gets whether there are any prepopulated values specified inside of an <c>interaction</c> element.
		/// </summary>
		/// <param name="instance">Instance on which to call the method.</param>
		public static bool HasInteractionValues(this XmlNode instance){
			if(instance == null){
				return false;
			}
			XmlNode nodeInteraction = instance.SelectSingleNode("interaction");
			if(nodeInteraction == null){
				return false;
			}
			if(nodeInteraction.Attributes != null){
				foreach(XmlAttribute xmlAttribute in nodeInteraction.Attributes){
					if(xmlAttribute.Value.Trim() != ""){
						return true;
					}
				}
			}
			foreach(XmlNode xmlChild in nodeInteraction.ChildNodes){
				if(xmlChild.InnerText.Trim() != ""){
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// The name of the attribute on nodes which are zonepop content popups indicating that they are zonepop content popups.
		/// </summary>
		static string ZONEPOP_IDENTIFIER_ATTRIBUTE_NAME = "isZonepopContentPopup";
	}
}
