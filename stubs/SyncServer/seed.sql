-- Demo data of the sync server replacement: one company (Az 1), agent 1 (password "demo") with a van, warehouses,
-- the options the app reads, customers, articles, prices, promotions, documents, payments due, statistics, CRM and
-- service calls. Dates are set relative to the day the database is made.
-- Columns of the company's database that the publication's filters read and the device does not keep.
ALTER TABLE Anag ADD COLUMN VisMob tinyint NULL;
-- The device keeps TbCauTra.VisMob as text; the company's database has the number that the filter compares.
ALTER TABLE TbCauTra DROP COLUMN VisMob;
ALTER TABLE TbCauTra ADD COLUMN VisMob bit NULL;

-- The company, its agent (password "demo", van warehouse 2, unsaleable goods in 3), an agent under it and warehouses.
INSERT INTO TbAziende (Cod, Guid, StaRec, VerRec, Des, PercMar) VALUES (1, lower(hex(randomblob(16))), 0, 1, 'Demo Distribuzione S.r.l.', 15);
INSERT INTO TbAgenti (Az, Cod, Guid, StaRec, VerRec, Des, UserName, Password, CodMag, CodMagInvend, PropSerie, GiorniDoc, PrivPag, PrivPorto, PrivVett, PrivDest, PrivList, PrivSped, PrivCauTra, PrivPrz, PrivSco, PrivIva, PrivCauMag, PrivMag, PrivOmag, PrivDesArt, PrivDoc, PrivGeAnagra, PrivGeCont, PrivGeAtt, PrivGeArticoli, PrivGeSca, PrivVisSca, PrivChiam, PrivModAnagra, PrivTipiDoc, IdUltTurno)
  VALUES (1, '1', lower(hex(randomblob(16))), 0, 1, 'Mario Rossi', 'mrossi', 'demo', 2, 3, 'A', 90, 1, 1, 1, 1, 1, 1, 1, 1, 7, 1, 1, 1, 1, 1, 1, 3, 1, 1, 1, 1, 2, 1, 1, 'OC,DDT,FAC,TRA,B', 0),
         (1, '2', lower(hex(randomblob(16))), 0, 1, 'Luca Ferri', 'lferri', 'demo', 1, 3, 'B', 90, 1, 1, 1, 1, 1, 1, 1, 1, 7, 1, 1, 1, 1, 1, 1, 3, 1, 1, 1, 1, 2, 1, 1, 'OC,DDT,FAC', 0);
INSERT INTO TbAgentiRel (Az, CodPadre, CodFiglio, Guid, StaRec, VerRec) VALUES (1, '1', '1', lower(hex(randomblob(16))), 0, 1), (1, '1', '2', lower(hex(randomblob(16))), 0, 1);
INSERT INTO TbMag (Az, Cod, Guid, StaRec, VerRec, Des, Targa, Tipo, CicloXE, Disp, VisMob) VALUES
  (1, 1, lower(hex(randomblob(16))), 0, 1, 'Magazzino sede', '', 0, 0, 1, 1),
  (1, 2, lower(hex(randomblob(16))), 0, 1, 'Furgone FG 123 AB', 'FG123AB', 1, 1, 1, 1),
  (1, 3, lower(hex(randomblob(16))), 0, 1, 'Furgone - merce invendibile', 'FG123AB', 1, 0, 0, 1);

-- Tables: VAT, payment terms, price lists, carriers, ports, transport reasons, channels, groups, classes.
INSERT INTO TbIva (Az, Cod, Guid, StaRec, VerRec, Des, Aliq) VALUES
  (1, '22', lower(hex(randomblob(16))), 0, 1, 'IVA 22%', 22), (1, '10', lower(hex(randomblob(16))), 0, 1, 'IVA 10%', 10), (1, '4', lower(hex(randomblob(16))), 0, 1, 'IVA 4%', 4);
INSERT INTO TbPaga (Az, Cod, Guid, StaRec, VerRec, Des, Tipo, Sco, VisMob) VALUES
  (1, 'RB30', lower(hex(randomblob(16))), 0, 1, 'Ri.Ba. 30 gg f.m.', 2, 0, 1),
  (1, 'RIM', lower(hex(randomblob(16))), 0, 1, 'Rimessa diretta 60 gg', 3, 0, 1),
  (1, 'CON', lower(hex(randomblob(16))), 0, 1, 'Contanti alla consegna', 4, 2, 1);
INSERT INTO TbListini (Az, Cod, Guid, StaRec, VerRec, Des, Tipo, Ivato, Def, VisMob) VALUES
  (1, '1', lower(hex(randomblob(16))), 0, 1, 'Listino base', 'V', 0, 1, 1), (1, '2', lower(hex(randomblob(16))), 0, 1, 'Listino ingrosso', 'V', 0, 0, 1);
INSERT INTO TbVett (Az, Cod, Guid, StaRec, VerRec, Des, VisMob) VALUES (1, 'MIT', lower(hex(randomblob(16))), 0, 1, 'Mittente', 1), (1, 'BRT', lower(hex(randomblob(16))), 0, 1, 'Corriere espresso', 1);
INSERT INTO TbPorto (Az, Cod, Guid, StaRec, VerRec, Des, VisMob) VALUES (1, 'F', lower(hex(randomblob(16))), 0, 1, 'Franco', 1), (1, 'A', lower(hex(randomblob(16))), 0, 1, 'Assegnato', 1);
INSERT INTO TbCauTra (Az, Cod, Guid, StaRec, VerRec, Des, VisMob) VALUES (1, 'VEN', lower(hex(randomblob(16))), 0, 1, 'Vendita', 1), (1, 'CV', lower(hex(randomblob(16))), 0, 1, 'Conto visione', 1);
INSERT INTO CanComm (Az, Cod, Guid, StaRec, VerRec, Des, Ord, VisMob) VALUES (1, 'HOR', lower(hex(randomblob(16))), 0, 1, 'Ho.Re.Ca.', 1, 1), (1, 'DET', lower(hex(randomblob(16))), 0, 1, 'Dettaglio', 2, 1);
INSERT INTO TbGMerc (Az, Cod, Guid, StaRec, VerRec, Des, VisMob) VALUES
  (1, 'CAF', lower(hex(randomblob(16))), 0, 1, 'Caffè', 1), (1, 'BEV', lower(hex(randomblob(16))), 0, 1, 'Bevande', 1), (1, 'DOL', lower(hex(randomblob(16))), 0, 1, 'Dolciario', 1), (1, 'ATT', lower(hex(randomblob(16))), 0, 1, 'Attrezzature', 1);
INSERT INTO TbSGMerc (Az, CodGru, Cod, Guid, StaRec, VerRec, Des, VisMob) VALUES (1, 'CAF', 'GRA', lower(hex(randomblob(16))), 0, 1, 'In grani', 1), (1, 'CAF', 'MAC', lower(hex(randomblob(16))), 0, 1, 'Macinato', 1);
INSERT INTO TbRaggr (Az, Tipo, Cod, Guid, StaRec, VerRec, Des, VisMob, Ord) VALUES (1, 1, 'BAR', lower(hex(randomblob(16))), 0, 1, 'Linea bar', 1, 1), (1, 1, 'HOT', lower(hex(randomblob(16))), 0, 1, 'Linea hotel', 1, 2);
INSERT INTO TbClsAna (Az, Tipo, Cod, Guid, StaRec, VerRec, Des) VALUES (1, 'C', 'BAR', lower(hex(randomblob(16))), 0, 1, 'Bar e caffetterie'), (1, 'C', 'RIS', lower(hex(randomblob(16))), 0, 1, 'Ristoranti');
-- A custom label barcode: "99" + article code (6) + quantity with two decimals (5), e.g. 99CAFFE100250.
INSERT INTO TbStrBar (Az, Cod, Guid, StaRec, VerRec, Tipo, Sep, Defin, AnaTipo, AnaCod, CodDocTipo, CodUm) VALUES (1, 1, lower(hex(randomblob(16))), 0, 1, 0, '', '99AAAAAAQQQDD', '', 0, '', '');

-- Document types, causali, profiles and numbering: an order, the van's delivery note and invoice, the transfer
-- to and from the van (its counterpart is the company's own registry, customer 900), the service-call document.
-- A new document takes the profile whose series (DocSerie, e.g. "A") holds its own: the transfers have series T,
-- so they get the transfer profile; the returns' profile (RIB) is named by the option CodDocProRibaltamento.
INSERT INTO TbCauMag (Az, Cod, Guid, StaRec, VerRec, Des, DesSint, Esis, VisMob, CodMagContr, CodCauContr, ValResoCli, ResoInvend, TipoXE) VALUES
  (1, 'VEN', lower(hex(randomblob(16))), 0, 1, 'Vendita', 'Vend.', '-', 1, 0, '', '', 0, 0),
  (1, 'RES', lower(hex(randomblob(16))), 0, 1, 'Reso da cliente', 'Reso', '+', 1, 3, '', '-', 1, 0),
  (1, 'TRA', lower(hex(randomblob(16))), 0, 1, 'Trasferimento', 'Trasf.', '-', 1, 2, 'CAR', '', 0, 1),
  (1, 'CAR', lower(hex(randomblob(16))), 0, 1, 'Carico da trasferimento', 'Car.', '+', 1, 0, '', '', 0, 1),
  (1, 'RIB', lower(hex(randomblob(16))), 0, 1, 'Ribaltamento merce resa', 'Rib.', '+', 1, 3, 'TRA', '', 0, 0);
INSERT INTO TbDocTipo (Az, Cod, Guid, StaRec, VerRec, Des, DesSint, DocTipo, CodNume, IdIcona, PropSerie, CodCau, CodMag, CodMagContr, AnaTipo, AnaCod, FlgInvio, InvEmAge, NrCopie, CodDocPro, VisMob) VALUES
  (1, 'OC', lower(hex(randomblob(16))), 0, 1, 'Ordine cliente', 'Ordine', 'OV', 'OC', 1, '', 'VEN', 1, 0, '', 0, 0, 0, 1, 'STD', 1),
  (1, 'DDT', lower(hex(randomblob(16))), 0, 1, 'Documento di trasporto', 'DDT', 'BV', 'DDT', 2, '', 'VEN', 2, 0, '', 0, 0, 0, 2, 'STD', 1),
  (1, 'FAC', lower(hex(randomblob(16))), 0, 1, 'Fattura accompagnatoria', 'Fattura', 'FV', 'FAC', 3, '', 'VEN', 2, 0, '', 0, 0, 0, 2, 'STD', 1),
  (1, 'TRA', lower(hex(randomblob(16))), 0, 1, 'Trasferimento furgone', 'Trasf.', 'MM', 'TRA', 5, 'T', 'TRA', 1, 2, 'C', 900, 0, 0, 1, 'TRA', 1),
  (1, 'B', lower(hex(randomblob(16))), 0, 1, 'Bolla di intervento', 'Interv.', 'BV', 'B', 0, '', 'VEN', 2, 0, '', 0, 0, 0, 1, 'STD', 1);
INSERT INTO TbDocPro (Az, Cod, Guid, StaRec, VerRec, DocTipo, Des, CodCau, CodMag, CodMagContr, AnaTipo, AnaCod, CodCauTra, CodClsDocPro, CodPag, StamPrz, StamTot, StamSitCF, DocSerie) VALUES
  (1, 'STD', lower(hex(randomblob(16))), 0, 1, '', 'Vendita standard', 'VEN', 0, 0, '', 0, 'VEN', '', '', 1, 1, 0, '"A"'),
  (1, 'TRA', lower(hex(randomblob(16))), 0, 1, 'MM', 'Trasferimento sede-furgone', 'TRA', 1, 2, 'C', 900, '', '', '', 0, 0, 0, '"T"'),
  (1, 'RIB', lower(hex(randomblob(16))), 0, 1, 'MM', 'Ribaltamento merce resa', 'RIB', 1, 3, 'C', 900, '', '', '', 0, 0, 0, '');
INSERT INTO TbNume (Az, Cod, Anno, Serie, Guid, StaRec, VerRec, Nr, Data)
  SELECT 1, c.column1, CAST(strftime('%Y', 'now', 'localtime') AS INT), c.column3, lower(hex(randomblob(16))), 0, 1, c.column2, datetime('now', 'localtime', 'start of day', '-3 days')
  FROM (VALUES ('OC', 2, 'A'), ('DDT', 2, 'A'), ('FAC', 2, 'A'), ('TRA', 1, 'T'), ('B', 1, 'A')) c;
INSERT INTO TbNum (Az, Tipo, Cod1, Cod2, Cod3, Guid, StaRec, VerRec, Nr, Data) VALUES (1, 'SP', '1', '', CAST(strftime('%Y', 'now', 'localtime') AS INT), lower(hex(randomblob(16))), 0, 1, 1, NULL);

-- Customers (the company's own registry, 900, is the counterpart of the van's transfers) with shipping addresses,
-- credit, and a contact of two of them (a lead of the CRM).
INSERT INTO Anag (Az, Tipo, Cod, Guid, StaRec, VerRec, RagSoc, Ind, Cap, Citta, Prov, CodFis, ParIva, CodPag, CodList, CodIva, CodAge, CodPorto, CodVett, CodCauTra, TipoUm, Tel, Cel, Contatto, Email, WebSite, SiglaRic, Lat, Long, CodCanComm, VisMob) VALUES
  (1, 'C', 1, lower(hex(randomblob(16))), 0, 1, 'Bar Centrale di Bianchi Luca', 'Via Roma 1', '20121', 'Milano', 'MI', 'BNCLCU70A01F205X', '01234567890', 'RB30', '1', '', '1', 'F', 'MIT', 'VEN', 0, '02 1234567', '333 1234567', 'Luca Bianchi', 'bar.centrale@example.com', '', 'BARCEN', 45.4642, 9.19, 'HOR', 1),
  (1, 'C', 2, lower(hex(randomblob(16))), 0, 1, 'Alimentari Verdi S.n.c.', 'Corso Italia 5', '10121', 'Torino', 'TO', '09876543210', '09876543210', 'RIM', '1', '', '1', 'F', 'MIT', 'VEN', 0, '011 7654321', '', 'Anna Verdi', 'verdi@example.com', '', 'VERDI', 45.0703, 7.6869, 'DET', 1),
  (1, 'C', 3, lower(hex(randomblob(16))), 0, 1, 'Ristorante Da Gino S.r.l.', 'Piazza del Duomo 3', '50122', 'Firenze', 'FI', '11223344556', '11223344556', 'CON', '2', '', '1', 'F', 'MIT', 'VEN', 0, '055 112233', '', 'Gino Pieri', 'dagino@example.com', 'www.dagino.example', 'DAGINO', 43.7731, 11.2560, 'HOR', 1),
  (1, 'C', 4, lower(hex(randomblob(16))), 0, 1, 'Hotel Bellavista S.p.A.', 'Viale dei Mille 20', '40121', 'Bologna', 'BO', '55667788990', '55667788990', 'RB30', '2', '', '', 'A', 'BRT', 'VEN', 0, '051 556677', '', 'Sara Neri', 'ordini@bellavista.example', '', 'BELLAV', 44.4949, 11.3426, 'HOR', 1),
  (1, 'C', 900, lower(hex(randomblob(16))), 0, 1, 'Demo Distribuzione S.r.l. - sede', 'Via dell''Industria 10', '20090', 'Segrate', 'MI', '00112233445', '00112233445', 'RIM', '1', '', '', '', '', '', 0, '02 9988776', '', '', 'magazzino@demo.example', '', 'SEDE', 45.4903, 9.2955, '', 1);
INSERT INTO AnagDest (Az, AnaTipo, AnaCod, Cod, Guid, StaRec, VerRec, RagSoc, Ind, Cap, Citta, Prov, Tel, Contatto, CodAge) VALUES
  (1, 'C', 1, 'MAG', lower(hex(randomblob(16))), 0, 1, 'Bar Centrale - magazzino', 'Via Po 10', '20121', 'Milano', 'MI', '02 1234568', 'Luca Bianchi', '1'),
  (1, 'C', 3, 'FIE', lower(hex(randomblob(16))), 0, 1, 'Da Gino - sala Fiesole', 'Via Mantellate 8', '50014', 'Fiesole', 'FI', '055 598765', 'Gino Pieri', '1');
INSERT INTO Contatti (Az, AnaTipo, AnaCod, Cod, Guid, StaRec, VerRec, Contatto, Tel, Cel, Email, Tipo, Predef, Des, Ind, Cap, Citta, Prov, ParIva, CodAge, CodMobile) VALUES
  (1, 'C', 3, 1, lower(hex(randomblob(16))), 0, 1, 'Gino Pieri', '055 112233', '347 7654321', 'gino@dagino.example', 'L', 1, 'Ristorante Da Gino', 'Piazza del Duomo 3', '50122', 'Firenze', 'FI', '11223344556', '1', 0),
  (1, 'C', 4, 2, lower(hex(randomblob(16))), 0, 1, 'Sara Neri', '051 556677', '', 'sara.neri@bellavista.example', 'L', 1, 'Hotel Bellavista', 'Viale dei Mille 20', '40121', 'Bologna', 'BO', '55667788990', '1', 0);

-- Articles with units, barcodes, lots, serial numbers, prices (a customer's own price has no list code),
-- discounts and promotions: a net price, an extra discount (on top of the customer's own) and a kit.
INSERT INTO Articoli (Az, Cod, Guid, StaRec, VerRec, Tipo, Des, DesEcr, CodUm, CodUmVen, CodUmPrzVen, QtaConf, CodIva, CodGMerc, CodSGMerc, CodRagr1, GesLotti, GesKit, GesMatr, QtaMinOrd, Esaur, VisMob) VALUES
  (1, 'CAFFE1', lower(hex(randomblob(16))), 0, 1, 0, 'Caffè in grani miscela bar 1 kg', 'CAFFE GRANI 1KG', 'KG', 'KG', 'KG', 6, '22', 'CAF', 'GRA', 'BAR', 0, 0, 0, 1, 0, 1),
  (1, 'CAFM25', lower(hex(randomblob(16))), 0, 1, 0, 'Caffè macinato moka 250 g', 'CAFFE MACIN 250G', 'PZ', 'PZ', 'PZ', 20, '22', 'CAF', 'MAC', 'BAR', 0, 0, 0, 1, 0, 1),
  (1, 'ZUCC05', lower(hex(randomblob(16))), 0, 1, 0, 'Zucchero in bustine (conf. 500)', 'ZUCCHERO BUSTINE', 'CF', 'CF', 'CF', 10, '10', 'DOL', '', 'BAR', 0, 0, 0, 1, 0, 1),
  (1, 'ACQ05', lower(hex(randomblob(16))), 0, 1, 0, 'Acqua minerale naturale 0,5 l', 'ACQUA NAT 0,5L', 'PZ', 'CT', 'PZ', 24, '22', 'BEV', '', 'HOT', 0, 0, 0, 24, 0, 1),
  (1, 'BISC01', lower(hex(randomblob(16))), 0, 1, 0, 'Biscotti al burro 500 g', 'BISCOTTI BURRO', 'CF', 'CF', 'CF', 12, '10', 'DOL', '', 'HOT', 1, 0, 0, 1, 0, 1),
  (1, 'MACC01', lower(hex(randomblob(16))), 0, 1, 0, 'Macchina espresso professionale 2 gruppi', 'MACCHINA ESPRESSO', 'PZ', 'PZ', 'PZ', 1, '22', 'ATT', '', 'BAR', 0, 0, 1, 1, 0, 1);
INSERT INTO ArticoliUm (Az, CodArt, CodUm, Guid, StaRec, VerRec, Conv, Tipo, Ven) VALUES
  (1, 'CAFFE1', 'KG', lower(hex(randomblob(16))), 0, 1, '', 0, 1), (1, 'CAFM25', 'PZ', lower(hex(randomblob(16))), 0, 1, '', 0, 1),
  (1, 'CAFM25', 'CT', lower(hex(randomblob(16))), 0, 1, 'QTA*20', 1, 1), (1, 'ZUCC05', 'CF', lower(hex(randomblob(16))), 0, 1, '', 0, 1),
  (1, 'ACQ05', 'PZ', lower(hex(randomblob(16))), 0, 1, '', 0, 1), (1, 'ACQ05', 'CT', lower(hex(randomblob(16))), 0, 1, 'QTA*24', 1, 1),
  (1, 'BISC01', 'CF', lower(hex(randomblob(16))), 0, 1, '', 0, 1), (1, 'MACC01', 'PZ', lower(hex(randomblob(16))), 0, 1, '', 0, 1);
INSERT INTO Barcode (Az, Code, Guid, StaRec, VerRec, CodArt, QtaConf) VALUES
  (1, '8001234567890', lower(hex(randomblob(16))), 0, 1, 'CAFFE1', 1), (1, '8001234567906', lower(hex(randomblob(16))), 0, 1, 'CAFM25', 1),
  (1, '8009876543217', lower(hex(randomblob(16))), 0, 1, 'ZUCC05', 1), (1, '8005550001112', lower(hex(randomblob(16))), 0, 1, 'ACQ05', 1),
  (1, '8005550001129', lower(hex(randomblob(16))), 0, 1, 'ACQ05', 24), (1, '8007770002223', lower(hex(randomblob(16))), 0, 1, 'BISC01', 1);
INSERT INTO ArticoliLotti (Az, CodArt, Cod, Guid, StaRec, VerRec, Des, DataPrep, DataScad, CodAlt, SyncDis) VALUES
  (1, 'BISC01', 'L2410', lower(hex(randomblob(16))), 0, 1, 'Lotto 2410', datetime('now', 'localtime', 'start of day', '-60 days'), datetime('now', 'localtime', 'start of day', '+120 days'), '', 0),
  (1, 'BISC01', 'L2411', lower(hex(randomblob(16))), 0, 1, 'Lotto 2411', datetime('now', 'localtime', 'start of day', '-30 days'), datetime('now', 'localtime', 'start of day', '+150 days'), '', 0);
INSERT INTO Matricole (Az, CodMatr, Guid, StaRec, VerRec, Des, CodArt, UltAnaTipo, UltAnaCod, RifDocTipo, RifDocAnno, RifDocSerie, RifDocNum, RifDocRiga, RifDocData) VALUES
  (1, 'ME2G-0001', lower(hex(randomblob(16))), 0, 1, 'Macchina espresso sala', 'MACC01', 'C', 3, 'FAC', CAST(strftime('%Y', 'now', 'localtime', '-400 days') AS INT), 'A', 7, 1, datetime('now', 'localtime', 'start of day', '-400 days')),
  (1, 'ME2G-0002', lower(hex(randomblob(16))), 0, 1, 'Macchina espresso banco', 'MACC01', 'C', 1, 'FAC', CAST(strftime('%Y', 'now', 'localtime', '-200 days') AS INT), 'A', 31, 1, datetime('now', 'localtime', 'start of day', '-200 days'));
INSERT INTO Listini (Az, CodArt, AnaTipo, AnaCod, Cod, CodUm, CodClsAna, CodClsArt, DaData, AData, AQta, Guid, StaRec, VerRec, Prz, CodPromo, Netto)
  SELECT 1, p.column1, p.column2, p.column3, p.column4, p.column5, '', '', '2000-01-01 00:00:00', '2099-12-31 00:00:00', 999999, lower(hex(randomblob(16))), 0, 1, p.column6, '', p.column7
  FROM (VALUES ('CAFFE1', '', 0, '1', 'KG', 18.5, 0), ('CAFFE1', '', 0, '2', 'KG', 16.9, 0), ('CAFFE1', 'C', 1, '', 'KG', 17.8, 1),
               ('CAFM25', '', 0, '1', 'PZ', 3.9, 0), ('CAFM25', '', 0, '2', 'PZ', 3.5, 0), ('ZUCC05', '', 0, '1', 'CF', 6.2, 0), ('ZUCC05', '', 0, '2', 'CF', 5.8, 0),
               ('ACQ05', '', 0, '1', 'PZ', 0.35, 0), ('ACQ05', '', 0, '2', 'PZ', 0.3, 0), ('BISC01', '', 0, '1', 'CF', 4.8, 0), ('BISC01', '', 0, '2', 'CF', 4.4, 0),
               ('MACC01', '', 0, '1', 'PZ', 2450, 0), ('MACC01', '', 0, '2', 'PZ', 2290, 0)) p;
INSERT INTO Sconti (Az, CodArt, AnaTipo, AnaCod, Cod, CodPromo, CodClsAna, CodClsArt, DaData, AData, AQta, Guid, StaRec, VerRec, Sco1, Sco2, Sco3, Sco4, Sco5, Sco6) VALUES
  (1, 'CAFFE1', 'C', 2, '', '', '', '', '2000-01-01 00:00:00', '2099-12-31 00:00:00', 999999, lower(hex(randomblob(16))), 0, 1, 5, 0, 0, 0, 0, 0),
  (1, 'ZUCC05', '', 0, '', '', '', '', '2000-01-01 00:00:00', '2099-12-31 00:00:00', 999999, lower(hex(randomblob(16))), 0, 1, 3, 0, 0, 0, 0, 0);
INSERT INTO PromoTes (Az, Cod, Guid, StaRec, VerRec, Des, Tipo, DaData, AData, VisMob, Note) VALUES
  (1, 'INV01', lower(hex(randomblob(16))), 0, 1, 'Promo inverno: caffè a prezzo netto', 8, datetime('now', 'localtime', 'start of day', '-10 days'), datetime('now', 'localtime', 'start of day', '+50 days'), 1, 'Prezzo netto sul caffè, con omaggio lo zucchero'),
  (1, 'EXT01', lower(hex(randomblob(16))), 0, 1, 'Extra sconto zucchero', 9, datetime('now', 'localtime', 'start of day', '-10 days'), datetime('now', 'localtime', 'start of day', '+50 days'), 1, 'Un 10 % in più sullo sconto del cliente, da 10 confezioni'),
  (1, 'KIT01', lower(hex(randomblob(16))), 0, 1, 'Kit moka: caffè macinato e zucchero', 2, datetime('now', 'localtime', 'start of day', '-10 days'), datetime('now', 'localtime', 'start of day', '+50 days'), 1, 'Quattro caffè macinati al 10 % e lo zucchero al 5 % di sconto');
INSERT INTO PromoRig (Az, Cod, Riga, Guid, StaRec, VerRec, CodArt, QtaMag, Prz, Sco1, Sco2, Sco3, Sco4, Sco5, Sco6, TipoOmag, CodIva, DaData, AData, Ord) VALUES
  (1, 'INV01', 1, lower(hex(randomblob(16))), 0, 1, 'CAFFE1', 6, 15.9, 0, 0, 0, 0, 0, 0, 0, '22', datetime('now', 'localtime', 'start of day', '-10 days'), datetime('now', 'localtime', 'start of day', '+50 days'), 1),
  (1, 'INV01', 2, lower(hex(randomblob(16))), 0, 1, 'ZUCC05', 1, 0, 0, 0, 0, 0, 0, 0, 1, '10', datetime('now', 'localtime', 'start of day', '-10 days'), datetime('now', 'localtime', 'start of day', '+50 days'), 2),
  (1, 'EXT01', 1, lower(hex(randomblob(16))), 0, 1, 'ZUCC05', 10, 0, 0, 10, 0, 0, 0, 0, 0, '10', datetime('now', 'localtime', 'start of day', '-10 days'), datetime('now', 'localtime', 'start of day', '+50 days'), 1),
  (1, 'KIT01', 1, lower(hex(randomblob(16))), 0, 1, 'CAFM25', 4, 3.9, 10, 0, 0, 0, 0, 0, 0, '22', datetime('now', 'localtime', 'start of day', '-10 days'), datetime('now', 'localtime', 'start of day', '+50 days'), 1),
  (1, 'KIT01', 2, lower(hex(randomblob(16))), 0, 1, 'ZUCC05', 1, 6.2, 5, 0, 0, 0, 0, 0, 0, '10', datetime('now', 'localtime', 'start of day', '-10 days'), datetime('now', 'localtime', 'start of day', '+50 days'), 2);
INSERT INTO ArticoliFreq (Az, AnaTipo, AnaCod, CodDest, CodArt, Guid, StaRec, VerRec, Qta, UltDocTipo, UltDocAnno, UltDocSerie, UltDocNr, UltDocRiga, UltDocData, UltDocQtaMag, UltDocPrz, UltDocPrzNetto, TotQtaVen) VALUES
  (1, 'C', 1, '', 'CAFFE1', lower(hex(randomblob(16))), 0, 1, 6, 'OC', CAST(strftime('%Y', 'now', 'localtime', '-20 days') AS INT), 'A', 1, 1, datetime('now', 'localtime', 'start of day', '-20 days'), 6, 17.8, 17.8, 48),
  (1, 'C', 1, '', 'ZUCC05', lower(hex(randomblob(16))), 0, 1, 2, 'OC', CAST(strftime('%Y', 'now', 'localtime', '-20 days') AS INT), 'A', 1, 2, datetime('now', 'localtime', 'start of day', '-20 days'), 2, 6.2, 6.01, 14);

-- Stock: the head office, the van and its unsaleable goods (articles without lots: the returns are unloaded with
-- no lot); lots; incoming purchases.
INSERT INTO ProgrArt (Az, CodArt, Guid, StaRec, VerRec, OAPDataCons, OAPQtaMag, CostUlt, CostMed) VALUES
  (1, 'CAFFE1', lower(hex(randomblob(16))), 0, 1, datetime('now', 'localtime', 'start of day', '+7 days'), 120, 11.2, 11.05),
  (1, 'CAFM25', lower(hex(randomblob(16))), 0, 1, NULL, 0, 2.1, 2.08), (1, 'ZUCC05', lower(hex(randomblob(16))), 0, 1, NULL, 0, 3.9, 3.85),
  (1, 'ACQ05', lower(hex(randomblob(16))), 0, 1, datetime('now', 'localtime', 'start of day', '+3 days'), 1200, 0.12, 0.12),
  (1, 'BISC01', lower(hex(randomblob(16))), 0, 1, NULL, 0, 2.7, 2.65), (1, 'MACC01', lower(hex(randomblob(16))), 0, 1, NULL, 0, 1480, 1480);
INSERT INTO ProgrSta (Az, CodMag, CodArt, Guid, StaRec, VerRec, Esis, TotOrdVen, TotOrdAcq, ArtEsisDisp)
  SELECT 1, s.column1, s.column2, lower(hex(randomblob(16))), 0, 1, s.column3, s.column4, s.column5, s.column3 - s.column4
  FROM (VALUES (1, 'CAFFE1', 340, 6, 120), (1, 'CAFM25', 480, 0, 0), (1, 'ZUCC05', 95, 2, 0), (1, 'ACQ05', 2400, 0, 1200), (1, 'BISC01', 150, 0, 0), (1, 'MACC01', 4, 0, 0),
               (2, 'CAFFE1', 24, 0, 0), (2, 'CAFM25', 40, 0, 0), (2, 'ZUCC05', 12, 0, 0), (2, 'ACQ05', 240, 0, 0), (2, 'BISC01', 24, 0, 0),
               (3, 'CAFM25', 3, 0, 0), (3, 'ZUCC05', 2, 0, 0)) s;
INSERT INTO ProgrLotti (Az, CodMag, CodArt, CodLotto, Guid, StaRec, VerRec, Esis) VALUES
  (1, 1, 'BISC01', 'L2410', lower(hex(randomblob(16))), 0, 1, 60), (1, 1, 'BISC01', 'L2411', lower(hex(randomblob(16))), 0, 1, 90),
  (1, 2, 'BISC01', 'L2411', lower(hex(randomblob(16))), 0, 1, 24);

-- Documents of the agent: an order (partly delivered, see DocStor), a van delivery note and an invoice.
INSERT INTO DocTes (Az, Tipo, Anno, Serie, Nr, Guid, StaRec, VerRec, DocTipo, AnaTipo, AnaCod, Data, Sco1, Sco2, ScoComm, ImpPag, CodPag, CodPorto, CodVett, CodDest, CodAge, CodList, CodCauTra, Note, StaDoc, Evas, DataCons, ReplUid, SyncSta, SyncDis, CodDocPro, Bozza, TotColli)
  SELECT 1, d.column1, CAST(strftime('%Y', d.column4) AS INT), 'A', d.column2, lower(hex(randomblob(16))), 0, 1, d.column3, 'C', d.column5, d.column4, 0, 0, 0, 0, d.column6, 'F', 'MIT', '', '1', '1', 'VEN', '', 0, d.column7, d.column4, '1', 0, 0, 'STD', 0, d.column8
  FROM (VALUES ('OC', 1, 'OV', datetime('now', 'localtime', 'start of day', '-20 days'), 1, 'RB30', '', 8),
               ('DDT', 1, 'BV', datetime('now', 'localtime', 'start of day', '-8 days'), 2, 'RIM', '', 16),
               ('FAC', 1, 'FV', datetime('now', 'localtime', 'start of day', '-3 days'), 3, 'CON', '', 13)) d;
INSERT INTO DocRig (Az, Tipo, Anno, Serie, Nr, Riga, Guid, StaRec, VerRec, DocTipo, CodArt, DesArt, CodUm, Qta, CodUmMag, QtaMag, QtaEvas, Evas, TipoOmag, CodUmPrz, Prz, Sco1, Sco2, Sco3, Sco4, Sco5, Sco6, PrzNetto, PrzList, Imp, CodIva, CodMag, CodCau, CodAge1, CodList, Ord)
  SELECT 1, r.column1, t.Anno, 'A', 1, r.column2, lower(hex(randomblob(16))), 0, 1, t.DocTipo, r.column3, a.Des, a.CodUm, r.column4, a.CodUm, r.column4, r.column8, r.column9, 0, a.CodUm, r.column5, r.column6, 0, 0, 0, 0, 0,
    round(r.column5 * (100 - r.column6) / 100.0, 4), r.column5, round(r.column4 * r.column5 * (100 - r.column6) / 100.0, 2), a.CodIva, r.column7, 'VEN', '1', '1', r.column2
  FROM (VALUES ('OC', 1, 'CAFFE1', 6, 17.8, 0, 1, 6, 'S'), ('OC', 2, 'ZUCC05', 2, 6.2, 3, 1, 0, ''),
               ('DDT', 1, 'CAFFE1', 6, 18.5, 5, 2, 0, ''), ('DDT', 2, 'ACQ05', 240, 0.35, 0, 2, 0, ''), ('DDT', 3, 'BISC01', 6, 4.8, 0, 2, 0, ''),
               ('FAC', 1, 'CAFM25', 20, 3.9, 0, 2, 0, ''), ('FAC', 2, 'ZUCC05', 4, 6.2, 3, 2, 0, ''), ('FAC', 3, 'BISC01', 10, 4.8, 0, 2, 0, '')) r
  JOIN DocTes t ON t.Az = 1 AND t.Tipo = r.column1 AND t.Serie = 'A' AND t.Nr = 1 JOIN Articoli a ON a.Az = 1 AND a.Cod = r.column3;
UPDATE DocTes SET TotImp = (SELECT round(sum(r.Imp), 2) FROM DocRig r WHERE r.Az = DocTes.Az AND r.Tipo = DocTes.Tipo AND r.Anno = DocTes.Anno AND r.Serie = DocTes.Serie AND r.Nr = DocTes.Nr),
  TotIva = (SELECT round(sum(r.Imp * i.Aliq / 100.0), 2) FROM DocRig r JOIN TbIva i ON i.Az = r.Az AND i.Cod = r.CodIva WHERE r.Az = DocTes.Az AND r.Tipo = DocTes.Tipo AND r.Anno = DocTes.Anno AND r.Serie = DocTes.Serie AND r.Nr = DocTes.Nr);
UPDATE DocTes SET Totale = TotImp + TotIva, ImpPag = CASE WHEN CodPag = 'CON' THEN TotImp + TotIva ELSE 0 END;
INSERT INTO DocRigDet (Az, Tipo, Anno, Serie, Nr, Riga, SubRiga, Guid, StaRec, VerRec, CodUm, Qta, CodUmMag, QtaMag, CodLotto, CodMatr)
  SELECT Az, Tipo, Anno, Serie, Nr, Riga, 1, lower(hex(randomblob(16))), 0, 1, CodUm, Qta, CodUmMag, QtaMag, 'L2411', '' FROM DocRig WHERE CodArt = 'BISC01';
-- Sales history: the delivery of the order's first row, earlier deliveries and invoices, a purchase.
INSERT INTO DocStor (Az, Tipo, Anno, Serie, Nr, Riga, Guid, StaRec, VerRec, DocTipo, AnaTipo, AnaCod, Data, CodAge, CodDest, TesSco1, TesSco2, TesScoC, TotImp, TotIva, Totale, CodArt, DesArt, CodUm, Qta, CodUmMag, QtaMag, TipoOmag, Prz, Sco1, Sco2, Sco3, Sco4, Sco5, Sco6, PrzNetto, Imp, ReplUid, SyncDis, Evas, QtaEvas, DocColTipo, DocColAnno, DocColSerie, DocColNr, DocColRiga)
  SELECT 1, h.column1, CAST(strftime('%Y', h.column4) AS INT), 'A', h.column2, h.column3, lower(hex(randomblob(16))), 0, 1, h.column5, h.column6, h.column7, h.column4, '1', '', 0, 0, 0, h.column11, round(h.column11 * 0.2, 2), round(h.column11 * 1.2, 2),
    h.column8, a.Des, a.CodUm, h.column9, a.CodUm, h.column9, 0, h.column10, 0, 0, 0, 0, 0, 0, h.column10, round(h.column9 * h.column10, 2), '1', 0, '', 0,
    h.column12, CASE WHEN h.column12 = '' THEN 0 ELSE CAST(strftime('%Y', 'now', 'localtime', '-20 days') AS INT) END, CASE WHEN h.column12 = '' THEN '' ELSE 'A' END, CASE WHEN h.column12 = '' THEN 0 ELSE 1 END, h.column13
  FROM (VALUES ('DDT', 41, 1, datetime('now', 'localtime', 'start of day', '-15 days'), 'BV', 'C', 1, 'CAFFE1', 6, 17.8, 106.8, 'OC', 1),
               ('FAC', 35, 1, datetime('now', 'localtime', 'start of day', '-45 days'), 'FV', 'C', 1, 'CAFFE1', 12, 18.5, 259.4, '', 0),
               ('FAC', 35, 2, datetime('now', 'localtime', 'start of day', '-45 days'), 'FV', 'C', 1, 'ZUCC05', 4, 6.2, 259.4, '', 0),
               ('FAC', 38, 1, datetime('now', 'localtime', 'start of day', '-32 days'), 'FV', 'C', 2, 'CAFM25', 40, 3.9, 156.0, '', 0),
               ('DDT', 36, 1, datetime('now', 'localtime', 'start of day', '-60 days'), 'BV', 'C', 3, 'ACQ05', 480, 0.35, 213.6, '', 0),
               ('DDT', 36, 2, datetime('now', 'localtime', 'start of day', '-60 days'), 'BV', 'C', 3, 'BISC01', 10, 4.8, 213.6, '', 0),
               ('BFO', 12, 1, datetime('now', 'localtime', 'start of day', '-25 days'), 'BA', 'F', 501, 'CAFFE1', 300, 11.2, 3360, '', 0)) h
  JOIN Articoli a ON a.Az = 1 AND a.Cod = h.column8;

-- Payments due (with the agents who collect them) and a collection not yet accounted.
INSERT INTO Scaden (Az, AnaTipo, AnaCod, Anno, Serie, Num, Rata, Guid, StaRec, VerRec, Tipo, DataFat, TotFat, DataScad, Imp, Saldo, Ins, Aut, SyncDis)
  SELECT 1, 'C', s.column1, CAST(strftime('%Y', s.column3) AS INT), 'A', s.column2, s.column4, lower(hex(randomblob(16))), 0, 1, s.column5, s.column3, s.column6, s.column7, s.column8, 'N', s.column9, 0, 0
  FROM (VALUES (1, 35, datetime('now', 'localtime', 'start of day', '-45 days'), 1, 2, 311.28, datetime('now', 'localtime', 'start of day', '+15 days'), 311.28, 0),
               (2, 38, datetime('now', 'localtime', 'start of day', '-32 days'), 1, 3, 187.2, datetime('now', 'localtime', 'start of day', '-2 days'), 93.6, 0),
               (2, 38, datetime('now', 'localtime', 'start of day', '-32 days'), 2, 3, 187.2, datetime('now', 'localtime', 'start of day', '+28 days'), 93.6, 0),
               (3, 29, datetime('now', 'localtime', 'start of day', '-90 days'), 1, 2, 420.5, datetime('now', 'localtime', 'start of day', '-30 days'), 420.5, 1)) s;
INSERT INTO ScadenAge (Az, AnaTipo, AnaCod, Anno, Serie, Num, CodAge, Guid, StaRec, VerRec, RigaExt)
  SELECT DISTINCT Az, AnaTipo, AnaCod, Anno, Serie, Num, '1', lower(hex(randomblob(16))), 0, 1, 0 FROM Scaden WHERE Rata = 1;
INSERT INTO ScadenPag (Az, Anno, CodAge, Nr, Riga, Guid, StaRec, VerRec, AnaTipo, AnaCod, CodDest, Segno, DataPag, ImpPag, ImpAbb, Saldo, PagDaCont, ScaAnno, ScaSerie, ScaNum, ScaRata, SyncDis, DocRifTipo, DocRifAnno, DocRifSerie, DocRifNr, IdTurno)
  SELECT 1, CAST(strftime('%Y', 'now', 'localtime') AS INT), '1', 1, 1, lower(hex(randomblob(16))), 0, 1, 'C', 3, '', '+', datetime('now', 'localtime', 'start of day', '-5 days'), 200, 0, 'N', 'S', Anno, 'A', 29, 1, 0, '', 0, '', 0, 0
  FROM Scaden WHERE AnaCod = 3;

-- Credit of the customers: the delivery notes not yet invoiced and the open payments due use it up.
INSERT INTO ProgrAnag (Az, AnaTipo, AnaCod, CodDest, Guid, StaRec, VerRec, TotBVDaFat, TotBVImpPag, FidoCon, FidoRes)
  SELECT 1, 'C', f.column1, '', lower(hex(randomblob(16))), 0, 1, f.column3, 0, f.column2, CASE WHEN f.column2 = 0 THEN 0 ELSE f.column2 - f.column3 - (SELECT coalesce(sum(Imp), 0) FROM Scaden WHERE AnaCod = f.column1) END
  FROM (SELECT column1, column2, (SELECT coalesce(sum(Totale), 0) FROM DocTes WHERE DocTipo = 'BV' AND AnaCod = column1) AS column3 FROM (VALUES (1, 5000), (2, 3000), (3, 0))) f;

-- CRM: activity types, a campaign, an opportunity and the agent's activities with the two contacts.
INSERT INTO TbTipiAtt (Az, Cod, Guid, StaRec, VerRec, Des, Ord, VisMob) VALUES
  (1, 1, lower(hex(randomblob(16))), 0, 1, 'Visita', 1, 1), (1, 2, lower(hex(randomblob(16))), 0, 1, 'Telefonata', 2, 1), (1, 3, lower(hex(randomblob(16))), 0, 1, 'Degustazione', 3, 1);
INSERT INTO TbCamp (Az, Cod, Guid, StaRec, VerRec, Des, Ord, VisMob) VALUES (1, 1, lower(hex(randomblob(16))), 0, 1, 'Campagna Horeca inverno', 1, 1);
INSERT INTO Opport (Az, Cod, Guid, StaRec, VerRec, Des, Ord, VisMob) VALUES (1, 1, lower(hex(randomblob(16))), 0, 1, 'Fornitura caffè e macchina', 1, 1);
INSERT INTO Attiv (Az, PartId, Cod, Guid, StaRec, VerRec, Des, Luogo, Stato, DataPre, TempPre, DataEse, TempEse, CodAge, CodCont, CodTipoAtt, CodOpp, CodCamp, Note, VisMob) VALUES
  (1, '1', 1, lower(hex(randomblob(16))), 0, 1, 'Presentazione nuova miscela', 'Firenze', 0, datetime('now', 'localtime', 'start of day', '+10 hours'), 1, NULL, 0, '1', 1, 3, 1, 1, 'Portare i campioni', 1),
  (1, '1', 2, lower(hex(randomblob(16))), 0, 1, 'Richiamare per il listino hotel', '', 0, datetime('now', 'localtime', 'start of day', '+1 days', '+15 hours'), 0.25, NULL, 0, '1', 2, 2, 0, 1, '', 1),
  (1, '1', 3, lower(hex(randomblob(16))), 0, 1, 'Visita di cortesia', 'Firenze', 1, datetime('now', 'localtime', 'start of day', '-7 days', '+11 hours'), 0.5, datetime('now', 'localtime', 'start of day', '-7 days', '+11 hours'), 0.5, '1', 1, 1, 0, 0, 'Interessati alla macchina a due gruppi', 1);

-- Service: a job order and the calls of the agent, the equipment of the customers is in Matricole.
INSERT INTO Commesse (Az, Cod, Guid, StaRec, VerRec, Des, DataAper, DataChius, DataScad, AnaTipo, AnaCod) VALUES
  (1, 'ASS-GINO', lower(hex(randomblob(16))), 0, 1, 'Assistenza macchine caffè Da Gino', datetime('now', 'localtime', 'start of day', '-180 days'), NULL, datetime('now', 'localtime', 'start of day', '+185 days'), 'C', 3);
INSERT INTO Chiamate (Az, PartId, Nr, Guid, StaRec, VerRec, AnaTipo, AnaCod, CodComm, Motivo, LavEff, DirInt, CodAge, Stato, OreNonPag, OreTotali, Data) VALUES
  (1, '1', 1, lower(hex(randomblob(16))), 0, 1, 'C', 3, 'ASS-GINO', 'La macchina della sala non eroga acqua calda', '', 1, '1', 0, 0, 0, datetime('now', 'localtime', 'start of day', '-1 days', '+16 hours')),
  (1, '1', 2, lower(hex(randomblob(16))), 0, 1, 'C', 1, '', 'Manutenzione programmata', 'Sostituite le guarnizioni dei gruppi', 0, '1', 2, 0.5, 2, datetime('now', 'localtime', 'start of day', '-14 days', '+10 hours'));

-- Statistics: sales by customer, article and month, with a chart, a trend, a table and a printed report; every view
-- can be filtered by customer and by article (dimensions 1 and 2, as their sheets do), by agent and by grouping
-- (dimensions 4 and 5). The values go to the device of agent 1 (CodAge).
INSERT INTO Stat (Az, Cod, Guid, StaRec, VerRec, Des, Note, CodAge, DataAgg) VALUES (1, 1, lower(hex(randomblob(16))), 0, 1, 'Vendite', 'Venduto degli ultimi tre mesi', '1', datetime('now', 'localtime', 'start of day', '-1 days', '+22 hours'));
INSERT INTO StatViste (Az, CodStat, Cod, Guid, StaRec, VerRec, Des, Tipo, CodAge, Gruppo, DefVal1, DefVal2, DefDim1, DefDim2, DefDim3, DefDim4, DefDim5) VALUES
  (1, 1, 1, lower(hex(randomblob(16))), 0, 1, 'Venduto per cliente', 2, '', 'Vendite', '<des>Valore</des><meta>valore</meta><xyz>y</xyz>', '<des>Quantità</des><meta>qta</meta>', '<des>Cliente</des><meta>Anag.Cod</meta><xyz>x</xyz>', '<des>Articolo</des><meta>Articoli.Cod</meta>', NULL, '<des>Agente</des><meta>TbAgenti.Cod</meta>', '<des>Raggruppamento</des><meta>TbRaggr.Cod</meta>'),
  (1, 1, 2, lower(hex(randomblob(16))), 0, 1, 'Andamento mensile', 1, '', 'Vendite', '<des>Valore</des><meta>valore</meta><xyz>y</xyz>', NULL, '<des>Cliente</des><meta>Anag.Cod</meta>', '<des>Articolo</des><meta>Articoli.Cod</meta>', '<des>Mese</des><meta>Mese</meta><xyz>x</xyz><order-fieldname>ValDim3</order-fieldname>', '<des>Agente</des><meta>TbAgenti.Cod</meta>', '<des>Raggruppamento</des><meta>TbRaggr.Cod</meta>'),
  (1, 1, 3, lower(hex(randomblob(16))), 0, 1, 'Venduto per articolo', 0, '', 'Vendite', '<des>Valore</des><meta>valore</meta><xyz>y</xyz>', '<des>Quantità</des><meta>qta</meta>', '<des>Cliente</des><meta>Anag.Cod</meta>', '<des>Articolo</des><meta>Articoli.Cod</meta><xyz>x</xyz>', NULL, '<des>Agente</des><meta>TbAgenti.Cod</meta>', '<des>Raggruppamento</des><meta>TbRaggr.Cod</meta>'),
  (1, 1, 4, lower(hex(randomblob(16))), 0, 1, 'Riepilogo per cliente', 4, '', 'Vendite', '<des>Valore</des><meta>valore</meta><xyz>y</xyz>', '<des>Quantità</des><meta>qta</meta>', '<des>Cliente</des><meta>Anag.Cod</meta><xyz>x</xyz>', '<des>Articolo</des><meta>Articoli.Cod</meta>', NULL, '<des>Agente</des><meta>TbAgenti.Cod</meta>', '<des>Raggruppamento</des><meta>TbRaggr.Cod</meta>');
INSERT INTO StatVal (Az, CodStat, Riga, Guid, StaRec, VerRec, CodAge, CodStatVista, Val1, Val2, ValDim1, DesDim1, ValDim2, DesDim2, ValDim3, DesDim3, ValDim4, DesDim4, ValDim5, DesDim5)
  SELECT 1, 1, row_number() OVER (), lower(hex(randomblob(16))), 0, 1, '1', 0, round(v.column4 * v.column5, 2), v.column4, CAST(v.column1 AS TEXT), n.RagSoc, v.column2, a.Des,
    strftime('%Y-%m', 'now', 'localtime', 'start of month', v.column3 || ' months'), strftime('%m/%Y', 'now', 'localtime', 'start of month', v.column3 || ' months'), g.Cod, g.Des, r.Cod, r.Des
  FROM (VALUES (1, 'CAFFE1', -2, 18, 18.5, '1'), (1, 'ZUCC05', -2, 6, 6.2, '1'), (1, 'CAFFE1', -1, 12, 18.5, '1'), (1, 'CAFFE1', 0, 6, 17.8, '1'), (2, 'CAFM25', -2, 60, 3.9, '1'),
               (2, 'CAFM25', -1, 40, 3.9, '1'), (2, 'ACQ05', 0, 240, 0.35, '1'), (3, 'ACQ05', -2, 480, 0.35, '1'), (3, 'BISC01', -1, 10, 4.8, '1'), (3, 'CAFM25', 0, 20, 3.9, '1'),
               (4, 'ACQ05', -1, 960, 0.3, '2'), (4, 'BISC01', 0, 24, 4.4, '2')) v
  JOIN Anag n ON n.Az = 1 AND n.Tipo = 'C' AND n.Cod = v.column1 JOIN Articoli a ON a.Az = 1 AND a.Cod = v.column2
  JOIN TbAgenti g ON g.Az = 1 AND g.Cod = v.column6 JOIN TbRaggr r ON r.Az = 1 AND r.Tipo = 1 AND r.Cod = a.CodRagr1;

-- Catalogue images (FilesGroup): the files are in the server's folder catalogue/.
INSERT INTO FilesTes (Az, Cod, Guid, StaRec, VerRec, Des) VALUES (1, '', lower(hex(randomblob(16))), 0, 1, 'Catalogo prodotti');
INSERT INTO FilesRig (Az, Cod, Id, Guid, StaRec, VerRec, Des, Tipo, Url, CodArt) VALUES
  (1, '', 1, lower(hex(randomblob(16))), 0, 1, 'Caffè in grani 1 kg', 0, 'caffe1.png', 'CAFFE1'), (1, '', 2, lower(hex(randomblob(16))), 0, 1, 'Macchina espresso', 0, 'macc01.png', 'MACC01');

-- Options of the app (family One, for every agent) and the tracking of the changes made here from now on, which
-- reach the devices on their next sync.
INSERT INTO Opzioni (Id, Guid, StaRec, VerRec, Fam, Nome, Area, Azienda, Dispositivo, Username, Ambito, Val)
  SELECT row_number() OVER (), lower(hex(randomblob(16))), 0, 1, 'One', 'BriraRa.Globali.' || o.column1, '', 1, '', '', '', o.column2
  FROM (VALUES ('List. predefinito', '1'), ('CodPagDefault', 'RIM'), ('CodMagSede', '1'), ('CodDocProRibaltamento', 'RIB'), ('ChiamataDocTipo', 'B'),
               ('SyncMenuConfig', '*'), ('AdminPassword', ''), ('PrintBackend', '0'), ('Gestione Lotti', '1'), ('Gestione Matricole', '1'),
               ('GG espos entro', '30')) o;
INSERT INTO Opzioni (Id, Guid, StaRec, VerRec, Fam, Nome, Area, Azienda, Dispositivo, Username, Ambito, Val) VALUES (100, lower(hex(randomblob(16))), 0, 1, 'SYS', 'BriraRa.Tracking.Enable', '', 1, '', '', '', 'true');
