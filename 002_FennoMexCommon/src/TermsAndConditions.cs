/*
 * Supplies two subscriber agreements as complete HTML documents, built from string literals, for a
 * view that renders HTML. Each public property calls its private builder on every read, so nothing
 * is cached or shared and every read returns the same text. Both documents use one layout: a
 * viewport meta tag, then a collapsed-border table. Its first row has two cells, a site block and
 * a title block, every later row spans both, and the table ends in an empty grey bar. The two
 * differ in header, typography and the list of personal details collected.
 */
namespace FennoMex.Common
{
    /// <summary>
    /// Has no fields and no setters, so the two properties can be read in any order, any number of
    /// times, and one read never affects the other or changes what a later read returns.
    /// </summary>
    public static class TermsAndConditions
    {
        /// <summary>
        /// Each read calls GetUpdatedAgreement again. The header's first cell loads its image from
        /// a remote address, so the logo appears only where the rendering view can fetch it.
        /// Because the image has alt="", nothing is drawn in its place when the fetch fails, and
        /// the site text below it still shows.
        /// </summary>
        public static string UpdatedAgreement
        {
            // No backing field and no setter: callers cannot replace this text, and any change to
            // the agreement is made only inside GetUpdatedAgreement.
            get { return GetUpdatedAgreement(); }
        }

        /// <summary>
        /// Same delegation as UpdatedAgreement, but the document is not just the first one without
        /// its image. Its title, clause wording, heading-based typography and collected-details
        /// list are all separate text. An edit to one agreement therefore never reaches the other,
        /// and wording both must share has to be changed in both methods.
        /// </summary>
        public static string UpdatedAgreementNoLogo
        {
            // The builder takes no input and only concatenates literals, so every read yields the
            // same string.
            get { return GetUpdatedAgreementNoLogo(); }
        }

        /// <summary>
        /// The table and most cells use width: auto, but the grey notice row's cell asks for a
        /// fixed 754.625px. On a screen narrower than that, the table can grow past the viewport
        /// the meta tag sets up. Clause 1.4 is an h4 while every other numbered clause is a p,
        /// which is what sets that heading apart. The repository link in clause 1.1 has
        /// target="_blank", so how it opens depends on the hosting view. The last row holds only
        /// &amp;nbsp; at a fixed 16.4pt height and serves as the grey closing bar.
        /// </summary>
        private static string GetUpdatedAgreement()
        {
            // Attribute values use escaped double quotes, so any double quote added inside this
            // literal must be escaped too; single quotes need no escaping. The text is HTML:
            // entities such as &nbsp; and &rsquo; must stay encoded, and a literal ampersand or
            // angle bracket in new wording must be written as an entity. Where one paragraph is
            // split across two literals, as in clause 1.4.8, the leading space of the second piece
            // belongs to the text. Dropping it runs the two sentences together. The header row has
            // two cells, and every later row uses colspan="2" to span both. A new row needs the
            // same colspan, or the table borders no longer line up. Clauses 1.8 to 1.14 list the
            // personal details collected, and clause 1.7 says signing consents to that processing.
            // If the app starts or stops collecting a detail, this list is the text the applicant
            // agrees to.
            return "<!DOCTYPE html>" +
"<html>" +
"<head> " +
    "<title>Page Title</title> <meta name=\"viewport\" content=\"width=device-width, initial-scale=1.0\"></head>" +
 
  "<body> " +
      "<table style=\"margin-left: -0.25pt; border-collapse: collapse; border: none; height: auto; width: auto;\"> " +
          "<tbody> " +
             "<tr style=\"page-break-inside: avoid; height: 56.35pt;\"> " +
                    "<td style=\"width: auto; border-top: 1pt solid windowtext; border-right: 1pt solid windowtext; border-left: 1pt solid windowtext; border-image: initial; border-bottom: none; padding: 0cm 5.4pt; height: 56.35pt;\"> " +
                        "<p style=\"text-align: center;\"><span style=\"font-size: 8.0pt; font-family: 'Century Gothic',sans-serif;\"><img src=\"https://www.northgate-cert.example/ResourcePackages/Garvevio/images/garvevio_logo.svg\" alt=\"\" width=\"195\" height=\"52\" /></span></p> " +
                        "<p style=\"text-align: center;\"><span style=\"font-size: 8.0pt; font-family: 'Century Gothic',sans-serif;\">www.northgate-cert.example</span></p> </td> " +
                 "<td style=\"width: auto; border-top: 1pt solid windowtext; border-left: none; border-bottom: none; border-right: 1pt solid windowtext; padding: 0cm 5.4pt; height: 56.35pt;\"> " +
                      "<h3 style=\"margin: 0cm 0cm 0.0001pt; text-align: center;\"><span style=\"color: #000080;\">DIGITAL SIGNATURE / SIGNINGHUB SUBSCRIBER AGREEMENT&nbsp;</span></h3> " +
                       "<p style=\"margin: 0cm 0cm 0.0001pt; text-align: center;\"><span style=\"font-size: 8.0pt; font-family: 'Century Gothic',sans-serif; text-transform: none;\">for a natural person applying for, accepting and using a digital certificate issued by Northgate Certification Company (GarveVio) for the purposes of digital signatures</span></p> " +
                    "</td> " +
             "</tr> " +
             "<tr style=\"height: 17.35pt;\"> " +
                "<td style=\"width: 754.625px; border: 1pt solid windowtext; background: #dfdfdf; padding: 0cm 5.4pt; height: 17.35pt;\" colspan=\"2\"> " +
                    "<p style=\"text-align: center;\"><span style=\"font-size: 14px;\"><strong><span style=\"color: #000080;\">IMPORTANT NOTICE (BEFORE YOU, THE APPLICANT, SUBMIT THIS APPLICATION, PLEASE READ THE FOLLOWING CAREFULLY)</span></strong></span></p> " +
                "</td> " +
             "</tr> " +
             "<tr style=\"height: 22.7pt;\"> " +
                "<td style=\"width: auto; border-top: none; border-left: 1pt solid windowtext; border-bottom: none; border-right: 1pt solid windowtext; padding: 0cm 5.4pt; height: 22.7pt;\" colspan=\"2\"> " +
                "<p>1.1 By signing this agreement, you agree to familiarise yourself and fully comply with the terms and conditions which you are bound by contained in the <strong>GarveVio AATL Certificate Practice Statement (CPS)</strong> whichever may be applicable to the application, available in the repository on <a href=\"http://www.northgate-cert.example/repository/\" target=\"_blank\" rel=\"noopener\">www.northgate-cert.example/repository/</a> as well as any other requirements set out by GarveVio in the digital signing of documents. You will further familiarise yourself with the relevant laws which&nbsp; govern digital document signing in your country or territory and by agreeing to the terms of this subscriber agreement, you confirm that you are legally entitled to use it in order to sign the document you will be signing digitally.</p> " +

"<p>1.2 By completing and submitting this Subscriber Agreement to GarveVio, together with the supporting documentation required, you, the applicant, are applying to be issued with a digital certificate (once issued, you will then be referred to as a subscriber) to enable you to sign data messages.&nbsp; Your resultant electronic signature will be deemed to be your digital signature .</p> " +

"<p>1.3 The issuance and subsequent use by you of the digital certificate is subject to the following terms and conditions:</p> " +

"<h4>1.4 YOU, THE APPLICANT WARRANT, ACCEPT AND AGREE THAT:</h4> " +

"<p>1.4.1 All information submitted by you in support of this digital certificate application is true and correct, and you shall subject yourself to a to face&ndash;to-face or equivalent identification by GarveVio in the establishment of your identity.</p> " +

"<p>1.4.2 The digital certificate issued to you and its subsequent use is personal to you, the subscriber (i.e. the person named in the digital certificate), to enable you to create digital&nbsp; signatures.</p> " +

"<p>1.4.3 You shall exercise all reasonable care to manage and retain control of the private key associated to the public key listed in the digital certificate, including retaining control of any pass-phrase, and prevent disclosure to a person not authorized to create your digital signature, and such duty shall continue throughout the period of validity of the digital certificate and during any period of suspension of the digital certificate.&nbsp;</p> " +

"<p>1.4.4 The utilisation of a digital signature will be legally binding in the same manner as a signature on paper, subject to governing laws in your country or territory.&nbsp; You will not use your digital certificate for any unlawful purpose.&nbsp;&nbsp;</p> " +

"<p>1.4.5 To all who reasonably rely on the information contained in the digital certificate you declare that: (i) you rightfully hold the private key corresponding to the public key listed in the digital certificate; (ii) all representations made by you to GarveVio and material to the information listed in the digital certificate are true; and (iii) all information in the digital certificate of which you have knowledge is true.</p> " +

"<p>1.4.6 You shall request GarveVio to revoke your digital certificate immediately on you becoming aware, or when you ought reasonably to have become aware, of any inaccurate information contained therein, or suspected loss, disclosure or compromise of your digital certificate&rsquo;s associated private key.</p> " +

"<p>1.4.7 You shall not monitor, interfere with, or reverse-engineer any technical implementation required for the creation of your digital certificate, or its use, or otherwise in any manner seek to compromise the security thereof.</p> " +

"<p>1.4.8 This agreement constitutes a legally binding document enforceable by law.&nbsp; Any failure by you to comply with your above obligations constitutes a material breach by you of this Subscriber Agreement." +
" This agreement is subject to the laws of the Republic of South Africa and by accepting it you accept the terms and conditions inside the Republic of South Africa. The entire agreement between GarveVio and yourself was entered into in the Republic of South Africa. Any legal proceeding resulting out of this agreement or your use of a digital signature will be adjudicated by the South African courts in the Republic of South Africa</p> " +

"<p>1.5 You accept and bear the risk of a compromise of your digital certificate and/or its associated private key, which may or may not be detected; and you accept and bear the risk of your compromised digital certificate and/or its associated private key being used to impersonate you and/or your electronic signature.</p> " +

"<p>1.6 Under no circumstances shall GarveVio, its licensors, suppliers and staff be liable, whether in contract, warranty, delict, vicarious liability or any other form of liability whatsoever, for any general, direct, indirect, incidental, special or consequential damages (including without limitation any loss of profits, loss of data, interruption, computer failure or pecuniary loss) arising out of your use or inability to use any of GarveVio&rsquo;s authentication products and/or services.</p> " +

"<p>1.7 In order to register your digital certificate, GarveVio needs to collect the following personal information and by signing this agreement you agree to this processing:</p> " +

"<p>1.8 An image of your face</p> " +

"<p>1.9 An image of a valid form of national identification in your country or territory</p> " +

"<p>1.10 Your name and surname</p> " +

"<p>1.11 Your telephone number</p> " +

"<p>1.12 Your company name</p> " +

"<p>1.13 Your email address</p> " +

"<p>1.14 Your geographic location&nbsp;</p> " +

"<p>1.15 GarveVio needs to collect this information in order to positively verify your identity and to create your electronic signature profile.</p> " +

"<p>1.16 We will keep your personal information confidential and only use it for internal purposes, to contact you, to reset a password if needed and for technical purposes.</p> " +

"<p>1.17 The personal information collected will be securely stored in a data centre, which may not be in your country of residence or citizenship and you expressly agree to the trans-border processing of all the personal information listed in this agreement</p> " +

"<p>1.18 Only authorised GarveVio staff will have access to your data and the data will only be used in connection with maintaining your signing profile, troubleshooting issues, assisting you with recovery of your login credentials and for audit purposes. Your personal information will only be viewable in controlled circumstances by authorised third parties, but will never be handed over to them.</p> " +

            "</td> " +
         "</tr> " +

          "<tr style=\"height: 16.4pt;\"> " +
                "<td style=\"width: auto; border: 1pt solid windowtext; background: #dfdfdf; padding: 0cm 5.4pt; height: 16.4pt;\" colspan=\"2\">&nbsp;</td> " +
            "</tr> " +
        "</tbody> " +
    "</table> " +
"</body> </html>";
        }

        /// <summary>
        /// Uses the same string rules as GetUpdatedAgreement: escaped double quotes inside
        /// attributes and entities for special characters. Each clause is a heading whose number
        /// sits in its own span, followed by a serif-font span of &amp;nbsp; runs that stands in
        /// for a tab. Top-level clauses are h2 with margin-left 14.2pt and text-indent -14.2pt, a
        /// hanging indent that pulls the number out to the left. Sub-clauses 1.4.1 to 1.4.8 are h3
        /// indented 1.0cm with seven &amp;nbsp;. Clauses 1.7 to 1.9 use eight and 1.10 to 1.16 use
        /// six, so text after a longer number starts at about the same point.
        /// </summary>
        private static string GetUpdatedAgreementNoLogo()
        {
            // Literals here join with no whitespace between tags, so any text split across two
            // literals needs its space inside one of them. An empty 7pt paragraph before the table
            // and an empty paragraph after it add spacing around it. The table declares height:
            // 1537px, which acts as a minimum: removing clauses leaves blank space, and adding
            // many lets it grow taller. The h1, h2 and h3 tags keep the view's default heading
            // weight and margins, because the spans set only size, family and colour. Clauses 1.8
            // to 1.14 list the details collected, and this 1.7 has no consent sentence, so this
            // list is the text to change if the collected details change.
            return "<!DOCTYPE html>" +
"<html>" +
"<head>" +
       "<title>Page Title</title><meta name=\"viewport\" content=\"width=device-width, initial-scale=1.0\"></head>" +

   "<body>" +
   "<p style=\"line-height: normal; width: auto;\"><span style=\"font-size: 7.0pt; font-family: 'Century Gothic',sans-serif;\">&nbsp;</span></p>" +
         "<table style=\"margin-left: -0.25pt; border-collapse: collapse; border: none; height: 1537px; width: auto;\">" +
            "<tbody>" +
                "<tr style=\"page-break-inside: avoid; height: 56.35pt;\">" +
                    "<td style=\"width: auto; border-top: 1pt solid windowtext; border-right: 1pt solid windowtext; border-left: 1pt solid windowtext; border-image: initial; border-bottom: none; padding: 0cm 5.4pt; height: 56.35pt;\">" +
                        "<p style=\"text-align: center;\"><span style=\"font-size: 8.0pt; font-family: 'Century Gothic',sans-serif;\"></span></p>" +
                        "<p style=\"text-align: center;\"><span style=\"font-size: 8.0pt; font-family: 'Century Gothic',sans-serif;\">www.northgate-cert.example</span></p></td>" +
                "<td style=\"width: auto; border-top: 1pt solid windowtext; border-left: none; border-bottom: none; border-right: 1pt solid windowtext; padding: 0cm 5.4pt; height: 56.35pt;\">" +
                    "<p style=\"margin: 0cm; margin-bottom: .0001pt; text-align: left;\"><span style=\"font-size: 10.0pt; font-family: 'Century Gothic',sans-serif; color: #002060; text-transform: none;\">ADVANCED ELECTRONIC SIGNATURE SUBSCRIBER AGREEMENT</span><span style=\"font-family: 'Century Gothic',sans-serif; color: #002060; text-transform: none;\"> / </span><span style=\"font-size: 10.0pt; font-family: 'Century Gothic',sans-serif; color: #002060; text-transform: none;\">SIGNINGHUB SUBSCRIBER AGREEMENT</span></p>" +
                    "<p style=\"margin: 0cm; margin-bottom: .0001pt;\"><span style=\"font-size: 8.0pt; font-family: 'Century Gothic',sans-serif; text-transform: none;\">for a natural person applying for, accepting and using a <em>digital certificate issued by Northgate Certification Company (GarveVio) </em>for the purposes of digital signatures or advanced <em>electronic signatures</em> in terms of the Electronic Communications and Transactions Act, 2002 (Act No. 25 of 2002)</span><span style=\"font-size: 5.0pt; font-family: 'Century Gothic',sans-serif; text-transform: none;\"> [v08-04-2015]</span></p></td>" +
            "</tr>" +
            "<tr style=\"height: 17.35pt;\">" +
                "<td style=\"width: 754.625px; border: 1pt solid windowtext; background: #dfdfdf; padding: 0cm 5.4pt; height: 17.35pt;\" colspan=\"2\">" +
                    "<h1 style=\"text-align: center;\"><span style=\"font-size: 8.0pt; font-family: 'Century Gothic',sans-serif; color: #002060; text-transform: none;\">1. </span><span style=\"font-size: 6.0pt; font-family: 'Century Gothic',sans-serif; color: #002060;\">IMPORTANT NOTICE (BEFORE YOU, THE APPLICANT, SUBMIT THIS APPLICATION, PLEASE READ THE FOLLOWING CAREFULLY</span><span style=\"font-size: 6.0pt; font-family: 'Century Gothic',sans-serif; color: #002060;\">)</span></h1></td>" +
            "</tr>" +
            "<tr style=\"height: 22.7pt;\">" +
                "<td style=\"width: auto; border-top: none; border-left: 1pt solid windowtext; border-bottom: none; border-right: 1pt solid windowtext; padding: 0cm 5.4pt; height: 22.7pt;\" colspan=\"2\">" +
                    "<h2 style=\"margin-left: 14.2pt; text-indent: -14.2pt; tab-stops: list 14.2pt;\"><span style=\"font-size: 6.0pt; font-family: 'Century Gothic',sans-serif;\">1.1<span style=\"font: 7.0pt 'Times New Roman';\">&nbsp;&nbsp; </span></span><span style=\"font-size: 6.0pt; font-family: 'Century Gothic',sans-serif;\">By signing this agreement, you agree to familiarise yourself and fully comply with the terms and conditions which you are bound by contained in the <strong>GarveVio AEsign Certificate Practice Statement (CPS) or GarveVio AATL Certificate Practice Statement (CPS) </strong>whichever may be applicable to the application, the <strong>Electronic Communications and Transactions Act 25 of 2002 (ECT Act)</strong> and <strong>ECT Act Accreditation Regulations</strong> available in the repository on </span><a href=\"http://www.northgate-cert.example/repository/\"><span style=\"font-size: 6.0pt; font-family: 'Century Gothic',sans-serif;\">www.northgate-cert.example/repository/</span></a><span style=\"font-size: 6.0pt; font-family: 'Century Gothic',sans-serif;\"> as well as any other requirements set out by GarveVio in the digital signing of documents. </span></h2>" +
                    "<h2 style=\"margin-left: 14.2pt; text-indent: -14.2pt; tab-stops: list 14.2pt;\"><span style=\"font-size: 6.0pt; font-family: 'Century Gothic',sans-serif;\">1.2<span style=\"font: 7.0pt 'Times New Roman';\">&nbsp;&nbsp; </span></span><span style=\"font-size: 6.0pt; font-family: 'Century Gothic',sans-serif;\">By completing and submitting this Subscriber Agreement to GarveVio, together with the supporting documentation required, you, the applicant, are applying to be issued with a digital certificate (once issued, you will then be referred to as a subscriber) to enable you to sign data messages.&nbsp; Your resultant electronic signature deemed to be your digital signature or advanced electronic signature by virtue of GarveVio&rsquo;s accreditation of its authentication products and services in terms of section 37 of the ECT Act.</span></h2>" +
                    "<h2 style=\"margin-left: 14.2pt; text-align: left; text-indent: -14.2pt; tab-stops: list 14.2pt;\"><span style=\"font-size: 6.0pt; font-family: 'Century Gothic',sans-serif;\">1.3<span style=\"font: 7.0pt 'Times New Roman';\">&nbsp;&nbsp; </span></span><span style=\"font-size: 6.0pt; font-family: 'Century Gothic',sans-serif;\">The issuance and subsequent use by you of the <em>digital certificate</em> is subject to the following terms and conditions:</span></h2>" +
                    "<h2 style=\"margin-left: 14.2pt; text-align: left; text-indent: -14.2pt; tab-stops: list 14.2pt;\"><span style=\"font-size: 6.0pt; font-family: 'Century Gothic',sans-serif;\">1.4<span style=\"font: 7.0pt 'Times New Roman';\">&nbsp;&nbsp; </span></span><strong><span style=\"font-size: 6.0pt; font-family: 'Century Gothic',sans-serif;\">YOU, THE APPLICANT WARRANT, ACCEPT AND AGREE THAT:</span></strong></h2>" +
                    "<h3 style=\"margin-left: 1.0cm; tab-stops: list 1.0cm;\"><span style=\"font-size: 6.0pt; font-family: 'Century Gothic',sans-serif;\">1.4.1<span style=\"font: 7.0pt 'Times New Roman';\">&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp; </span></span><span style=\"font-size: 6.0pt; font-family: 'Century Gothic',sans-serif;\">All information submitted by you in support of this digital certificate application is true and correct, and you shall subject yourself to a to face&ndash;to-face or equivalent identification by GarveVio in the establishment of your identity.</span></h3>" +
                    "<h3 style=\"margin-left: 1.0cm; tab-stops: list 1.0cm;\"><span style=\"font-size: 6.0pt; font-family: 'Century Gothic',sans-serif;\">1.4.2<span style=\"font: 7.0pt 'Times New Roman';\">&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp; </span></span><span style=\"font-size: 6.0pt; font-family: 'Century Gothic',sans-serif;\">The digital certificate issued to you and its subsequent use is personal to you, the subscriber (i.e. the person named in the digital certificate), to enable you to create advanced electronic signatures.</span></h3>" +
                    "<h3 style=\"margin-left: 1.0cm; tab-stops: list 1.0cm;\"><span style=\"font-size: 6.0pt; font-family: 'Century Gothic',sans-serif;\">1.4.3<span style=\"font: 7.0pt 'Times New Roman';\">&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp; </span></span><span style=\"font-size: 6.0pt; font-family: 'Century Gothic',sans-serif;\">You shall exercise all reasonable care to manage and retain control of the private key associated to the public key listed in the digital certificate, including retaining control of any pass-phrase, and prevent disclosure to a person not authorized to create your advanced electronic signature, and such duty shall continue throughout the period of validity of the digital certificate and during any period of suspension of the digital certificate.</span></h3>" +
                    "<h3 style=\"margin-left: 1.0cm; tab-stops: list 1.0cm;\"><span style=\"font-size: 6.0pt; font-family: 'Century Gothic',sans-serif;\">1.4.4<span style=\"font: 7.0pt 'Times New Roman';\">&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp; </span></span><span style=\"font-size: 6.0pt; font-family: 'Century Gothic',sans-serif;\">The utilisation of a digital signature will be legally binding in the same manner as a signature on paper.&nbsp; You will not use your digital certificate for any unlawful purpose.&nbsp; </span></h3>" +
                    "<h3 style=\"margin-left: 1.0cm; tab-stops: list 1.0cm;\"><span style=\"font-size: 6.0pt; font-family: 'Century Gothic',sans-serif;\">1.4.5<span style=\"font: 7.0pt 'Times New Roman';\">&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp; </span></span><span style=\"font-size: 6.0pt; font-family: 'Century Gothic',sans-serif;\">To all who reasonably rely on the information contained in the digital certificate that: (i) you rightfully hold the private key corresponding to the public key listed in the digital certificate; (ii) all representations made by you to GarveVio and material to the information listed in the digital certificate are true; and (iii) all information in the digital certificate of which you have knowledge is true.</span></h3>" +
                    "<h3 style=\"margin-left: 1.0cm; tab-stops: list 1.0cm;\"><span style=\"font-size: 6.0pt; font-family: 'Century Gothic',sans-serif;\">1.4.6<span style=\"font: 7.0pt 'Times New Roman';\">&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp; </span></span><span style=\"font-size: 6.0pt; font-family: 'Century Gothic',sans-serif;\">You shall request GarveVio to revoke your digital certificate immediately on you becoming aware, or when you ought reasonably to have become aware, of any inaccurate information contained therein, or suspected loss, disclosure or compromise of your digital certificate&rsquo;s associated private key.</span></h3>" +
                    "<h3 style=\"margin-left: 1.0cm; tab-stops: list 1.0cm;\"><span style=\"font-size: 6.0pt; font-family: 'Century Gothic',sans-serif;\">1.4.7<span style=\"font: 7.0pt 'Times New Roman';\">&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp; </span></span><span style=\"font-size: 6.0pt; font-family: 'Century Gothic',sans-serif;\">You shall not monitor, interfere with, or reverse-engineer any technical implementation required for the creation of your digital certificate, or its use, or otherwise in any manner seek to compromise the security thereof.</span></h3>" +
                    "<h3 style=\"margin-left: 1.0cm; tab-stops: list 1.0cm;\"><span style=\"font-size: 6.0pt; font-family: 'Century Gothic',sans-serif;\">1.4.8<span style=\"font: 7.0pt 'Times New Roman';\">&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp; </span></span><span style=\"font-size: 6.0pt; font-family: 'Century Gothic',sans-serif;\">This agreement constitutes a legally binding document enforceable by law.&nbsp; </span><span style=\"font-size: 6.0pt; font-family: 'Century Gothic',sans-serif;\">Any failure by you to comply with your above obligations constitutes a material breach by you of this Subscriber Agreement.</span></h3>" +
                    "<h2 style=\"margin-left: 14.2pt; text-indent: -14.2pt; tab-stops: list 14.2pt;\"><span style=\"font-size: 6.0pt; font-family: 'Century Gothic',sans-serif;\">1.5<span style=\"font: 7.0pt 'Times New Roman';\">&nbsp;&nbsp; </span></span><span style=\"font-size: 6.0pt; font-family: 'Century Gothic',sans-serif;\">You accept and bear the risk of a compromise of your digital certificate and/or its associated private key, which may or may not be detected; and you accept and bear the risk of your compromised digital certificate and/or its associated private key being used to impersonate you and/or your electronic signature.</span></h2>" +
                    "<h2 style=\"margin-left: 14.2pt; text-indent: -14.2pt; tab-stops: list 14.2pt;\"><span style=\"font-size: 6.0pt; font-family: 'Century Gothic',sans-serif;\">1.6<span style=\"font: 7.0pt 'Times New Roman';\">&nbsp;&nbsp; </span></span><span style=\"font-size: 6.0pt; font-family: 'Century Gothic',sans-serif;\">Under no circumstances shall GarveVio, its licensors, suppliers and staff be liable, whether in contract, warranty, delict, vicarious liability or any other form of liability whatsoever, for any general, direct, indirect, incidental, special or consequential damages (including without limitation any loss of profits, loss of data, interruption, computer failure or pecuniary loss) arising out of your use or inability to use any of GarveVio&rsquo;s authentication products and/or services.</span></h2>" +
                    "<h2><span style=\"font-size: 6.0pt; font-family: 'Century Gothic',sans-serif;\">1.7<span style=\"font: 7.0pt 'Times New Roman';\">&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp; </span></span><span style=\"font-size: 6.0pt; font-family: 'Century Gothic',sans-serif; color: black;\">In order to register your digital certificate, GarveVio needs to collect the following personal information:</span></h2>" +
                    "<h2><span style=\"font-size: 6.0pt; font-family: 'Century Gothic',sans-serif;\">1.8<span style=\"font: 7.0pt 'Times New Roman';\">&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp; </span></span><span style=\"font-size: 6.0pt; font-family: 'Century Gothic',sans-serif; color: black;\">Your name and surname</span></h2>" +
                    "<h2><span style=\"font-size: 6.0pt; font-family: 'Century Gothic',sans-serif;\">1.9<span style=\"font: 7.0pt 'Times New Roman';\">&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp; </span></span><span style=\"font-size: 6.0pt; font-family: 'Century Gothic',sans-serif; color: black;\">Your telephone number</span></h2>" +
                    "<h2><span style=\"font-size: 6.0pt; font-family: 'Century Gothic',sans-serif;\">1.10<span style=\"font: 7.0pt 'Times New Roman';\">&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp; </span></span><span style=\"font-size: 6.0pt; font-family: 'Century Gothic',sans-serif; color: black;\">Your company name</span></h2>" +
                    "<h2><span style=\"font-size: 6.0pt; font-family: 'Century Gothic',sans-serif;\">1.11<span style=\"font: 7.0pt 'Times New Roman';\">&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp; </span></span><span style=\"font-size: 6.0pt; font-family: 'Century Gothic',sans-serif; color: black;\">Your job title</span></h2>" +
                    "<h2><span style=\"font-size: 6.0pt; font-family: 'Century Gothic',sans-serif;\">1.12<span style=\"font: 7.0pt 'Times New Roman';\">&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp; </span></span><span style=\"font-size: 6.0pt; font-family: 'Century Gothic',sans-serif; color: black;\">Your email address</span></h2>" +
                    "<h2><span style=\"font-size: 6.0pt; font-family: 'Century Gothic',sans-serif;\">1.13<span style=\"font: 7.0pt 'Times New Roman';\">&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp; </span></span><span style=\"font-size: 6.0pt; font-family: 'Century Gothic',sans-serif; color: black;\">A copy of your ID </span></h2>" +
                    "<h2><span style=\"font-size: 6.0pt; font-family: 'Century Gothic',sans-serif;\">1.14<span style=\"font: 7.0pt 'Times New Roman';\">&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp; </span></span><span style=\"font-size: 6.0pt; font-family: 'Century Gothic',sans-serif; color: black;\">Security questions and answers</span></h2>" +
                    "<h2><span style=\"font-size: 6.0pt; font-family: 'Century Gothic',sans-serif;\">1.15<span style=\"font: 7.0pt 'Times New Roman';\">&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp; </span></span><span style=\"font-size: 6.0pt; font-family: 'Century Gothic',sans-serif; color: black;\">GarveVio needs to collect this information in order to positively verify your identity and to create your electronic signature profile.</span></h2>" +
                    "<h2><span style=\"font-size: 6.0pt; font-family: 'Century Gothic',sans-serif;\">1.16<span style=\"font: 7.0pt 'Times New Roman';\">&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp; </span></span><span style=\"font-size: 6.0pt; font-family: 'Century Gothic',sans-serif; color: black;\">We will keep your personal information confidential and only use it for internal purposes, to contact you, to reset a password if needed and for technical purposes.</span></h2>" +
                "</td>" +
            "</tr>" +
               "<tr style=\"height: 16.4pt;\">" +
                    "<td style=\"width: auto; border: 1pt solid windowtext; background: #dfdfdf; padding: 0cm 5.4pt; height: 16.4pt;\" colspan=\"2\">&nbsp;</td>" +
                "</tr>" +
            "</tbody>" +
        "</table>" +
    "<p style=\"line-height: normal;\">&nbsp;</p>" +
"</body></html>";
        }
    }
}
